/*
 * Names three quiz modes: topic with results, random with results, and random online.
 */
namespace ProfQuizMobileXF
{
    public enum QuizMode
    {
        TopicWithResults,
        RandomWithResults,
        RandomOnline
    }
}
