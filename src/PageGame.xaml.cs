/*
 * Runs one quiz round for a profession. The round loads its questions by topic or at random, shows
 * them one at a time with up to five tickable answer rows, scores each set of ticks and finally
 * hands the totals to a result page. Control goes from the constructor through LoadQuestions into
 * setNextQuestion, which fills the page for the question at questionIndex and clears the ticks.
 * Taps on the continue control call checkAnswers and then advance questionIndex. The AwChecked
 * array is the state shared by the tick handler, CheckedCount and checkAnswers, and its slots line
 * up with answer rows 1 to 5.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;

using Acr.UserDialogs;

using ProfQuizMobileXF.Models;
using ProfQuizMobileXF.Db;
using Image = Xamarin.Forms.Image;

namespace ProfQuizMobileXF
{
    public partial class PageGame : ContentPage
    {
        int profId;
        int topId;
        QuizMode mode;
        Repo repo;

        /// <summary>
        /// One tick flag per answer row: slot 0 belongs to imgAw1 and rlAw1, up to slot 4 for
        /// imgAw5 and rlAw5. The tap handler writes it, ResetCheckboxes clears it, and CheckedCount
        /// and checkAnswers read it.
        /// </summary>
        bool[] AwChecked = new bool[5];

        /// <summary>
        /// Zero-based position in questions of the question on screen. A value equal to or past the
        /// count makes setNextQuestion open the result page instead of a question.
        /// </summary>
        int questionIndex = 0;

        IEnumerable<Question> questions;
        Question question;
        IEnumerable<Answer> answers;
        Profession prof;
        Topic top;

        /// <summary>
        /// Kept so that the picture tap can hand the same source to PageImage.
        /// </summary>
        ImageSource imgSource;

        /// <summary>
        /// Score per question, filled by checkAnswers. Only the first score for a given question
        /// object is stored, so revisiting a question with the toolbar arrows does not overwrite
        /// it.
        /// </summary>
        Dictionary<Question, double> QuestionPoints = new Dictionary<Question, double>();

        /// <summary>
        /// Set by checkAnswers once solutions are shown and cleared by setNextQuestion. While it is
        /// set, the tick images ignore taps, so the scored answer set cannot change.
        /// </summary>
        public bool SolutionsShown;
        /// <summary>
        /// Tells the continue tap that the result page has been pushed, so a tap past the end goes
        /// back instead of asking for answers.
        /// </summary>
        bool ResultPageShown;

        /// <summary>
        /// Each call of checkAnswers adds 100 to TotalPossiblePoints and adds the clamped score of
        /// the question to TotalPoints.
        /// </summary>
        double TotalPossiblePoints;
        double TotalPoints;

        /// <summary>
        /// When true, each question takes two continue taps: the first scores and colours the rows,
        /// the second advances. When false, one tap scores and advances without colouring.
        /// </summary>
        bool showSolutions = true;

        // OnlineGame-Mode
        public int gameId;
        public int gameUserId1 = -1;
        public int gameUserId2 = -2;

        // Spearate Sizes for iOS
        bool iOsSizeSmallered = false;


        /// <summary>
        /// Order matters here. InitializeComponent must run before the handlers attach to the named
        /// controls, and prof and top must be loaded before LoadQuestions reads their ids. A topId
        /// of 0 or less leaves top unset, which only works in the random modes.
        /// </summary>
        public PageGame(Repo repo, QuizMode mode, int profId, int topId)
        {
            this.InitializeComponent();

            this.AddImageClickEvents();
            this.AddImgContinueClick();

            this.repo = repo;
            this.profId = profId;
            this.topId = topId;
            this.mode = mode;
            prof = repo.GetProfession(profId);
            if (topId > 0)
                top = repo.getTopic(topId);

            this.LoadQuestions();

            AddMenues();

            // Shows the question at the restored or zero index; with an empty question list it
            // goes straight to the result page.
            this.setNextQuestion();
        }

        /// <summary>
        /// In topic mode, two toolbar arrows step through the questions without scoring. Each arrow
        /// is inserted at position 0, so ◄, added second, ends up left of ►. ► has no upper bound,
        /// so stepping past the last question opens the result page.
        /// </summary>
        private void AddMenues()
        {
            if (mode==QuizMode.TopicWithResults)
            {
                ToolbarItems.Insert(0, new ToolbarItem("►", "", () => {
                    questionIndex++;
                    setNextQuestion();
                }));

                ToolbarItems.Insert(0, new ToolbarItem("◄", "", () => {
                    questionIndex--;
                    // Clamped so that ◄ on the first question reloads question 1 rather than
                    // indexing -1.
                    questionIndex = Math.Max(0, questionIndex);
                    setNextQuestion();
                }));
            }

            (Application.Current as App).MayAddToolbarOption(new ActionSheetOption("Von vorne beginnen", () => {
                // Restarting only rewinds the index; the points gathered so far stay in
                // TotalPoints and QuestionPoints. ContentPage_Disappearing removes this option by
                // its title, so the two strings must match.
                questionIndex = 0;
                setNextQuestion();
            }));

        }

        /// <summary>
        /// One shared recognizer serves all five tick images, and sender tells which row was
        /// tapped.
        /// </summary>
        private void AddImageClickEvents()
        {
            TapGestureRecognizer tap_gesture = new TapGestureRecognizer();
            tap_gesture.Tapped += (sender, e) =>
            {
                if (!SolutionsShown) // Nur klickbar, solange keine Lösungen angezeigt sind.
                {
                    bool checkmarkWasSet = false;

                    // The tick state is read back from the image file name, so the source must be
                    // a file source. ResetCheckboxes ensures this by setting check0.png on every
                    // row for each question.
                    if ((((Image)sender).Source as FileImageSource).File == "check0.png")
                    {
                        ((Image)sender).Source = ImageSource.FromFile("check1.png");
                        checkmarkWasSet = true;
                    }
                    else
                    {
                        ((Image)sender).Source = ImageSource.FromFile("check0.png");
                        checkmarkWasSet = false;
                    }


                    // Maps the tapped image to its AwChecked slot.
                    if (sender == imgAw1)
                        AwChecked[0] = checkmarkWasSet;
                    if (sender == imgAw2)
                        AwChecked[1] = checkmarkWasSet;
                    if (sender == imgAw3)
                        AwChecked[2] = checkmarkWasSet;
                    if (sender == imgAw4)
                        AwChecked[3] = checkmarkWasSet;
                    if (sender == imgAw5)
                        AwChecked[4] = checkmarkWasSet;
                }
            };
            imgAw1.GestureRecognizers.Add(tap_gesture);
            imgAw2.GestureRecognizers.Add(tap_gesture);
            imgAw3.GestureRecognizers.Add(tap_gesture);
            imgAw4.GestureRecognizers.Add(tap_gesture);
            imgAw5.GestureRecognizers.Add(tap_gesture);
        }


        /// <summary>
        /// The continue image and label share one recognizer, so either of them drives the
        /// score-then-advance flow.
        /// </summary>
        private void AddImgContinueClick()
        {
            TapGestureRecognizer tap_gesture = new TapGestureRecognizer();
            tap_gesture.Tapped += (sender, e) =>
            {
                // Past the end, with the result page already pushed, only iOS pops back; on other
                // platforms the tap does nothing.
                if (questionIndex >= questions.Count() && ResultPageShown)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ResultPageShown = false;
                        this.Navigation.PopAsync();
                    }
                }
                else
                {
                    // Blocks scoring an empty answer set. On the second tap of a question the
                    // ticks are still set, because tick taps are ignored while SolutionsShown is
                    // true, so this check passes.
                    if (CheckedCount() == 0)
                    {
                        DisplayAlert("Antworten fehlen", "Bitte mindestens eine Antwort auswählen", "OK");
                        return;
                    }

                    // First tap of the two-tap flow: score and colour the rows, then relabel the
                    // control so the next tap advances.
                    if (showSolutions && !SolutionsShown)
                    {
                        checkAnswers();
                        lblContinue.Text = "nächste Frage";
                        lblContinue.Text = lblContinue.Text.ToUpper();
                    }
                    else if (showSolutions)
                    {
                        questionIndex++;

                        setNextQuestion();
                    }
                    else
                    {
                        checkAnswers();
                        questionIndex++;

                        setNextQuestion();
                    }
                }

            };

            imgContinue.GestureRecognizers.Add(tap_gesture);
            lblContinue.GestureRecognizers.Add(tap_gesture);

            // A separate recognizer handles the question picture; questions without a picture
            // ignore the tap.
            TapGestureRecognizer image_tap_gesture = new TapGestureRecognizer();
            image_tap_gesture.Tapped += async (sender, e) =>
            {
                if (question.Image_ID > 0)
                {
                    PageImage pageImage = new PageImage(repo, imgSource, question);

                    await Navigation.PushAsync(pageImage);
                }
            };

            imgImage.GestureRecognizers.Add(image_tap_gesture);

        }


        private void LoadQuestions()
        {
            if (mode == QuizMode.TopicWithResults)
            {
                questions = repo.GetQuestionsForTopic(top.Id, prof.Id);
            }
            else if (mode is QuizMode.RandomWithResults || mode is QuizMode.RandomOnline)
            {
                questions = repo.GetQuestionsRandom(prof.Id);
            }

            if (mode == QuizMode.TopicWithResults)
            {
                // Resumes the saved position for this profession and topic. A saved index on or
                // after the last question starts over: with 10 questions, a saved 9 becomes 0
                // while a saved 8 is kept.
                questionIndex = AppSettings.LastQuestionIndex_Get(profId, topId);
                if (questionIndex >= questions.Count() - 1)
                {
                    questionIndex = 0;
                }
            }

        }

        /// <summary>
        /// Scores the ticks against answers and, when solutions are shown, colours the rows: green
        /// for a ticked correct answer, red for a ticked wrong one or an unticked correct one. Each
        /// row that matches the key earns 100 divided by the number of scored rows, each mismatch
        /// costs 10, and the sum is clamped at 0.
        /// </summary>
        private void checkAnswers()
        {
            double points = 0;

            TotalPossiblePoints += 100;

            // Only the answers shown in the five rows are scored; a sixth answer has no row and no
            // AwChecked slot, so it is left out of the count as well.
            int answerCount = Math.Min(answers.Count(), AwChecked.Length);
            // Example with four answers where rows 1 and 3 are correct and rows 1 and 2 are
            // ticked: singlepoint is 25, so row 1 gives +25, row 2 -10, row 3 -10 and row 4 +25, a
            // total of 30. With zero answers the loop does not run and points stays 0.
            double singlepoint = 100d / answerCount;
            double negativepoint = -10;

            for (int i = 0; i < answerCount; i++)
            {
                if (AwChecked[i]) // Antwort ausgewählt
                {
                    if (answers.ElementAt(i).Correct)
                    {
                        if (showSolutions)
                        {
                            switch (i)
                            {
                                case 0:
                                    rlAw1.BackgroundColor = Config.Green;
                                    break;
                                case 1:
                                    rlAw2.BackgroundColor = Config.Green;
                                    break;
                                case 2:
                                    rlAw3.BackgroundColor = Config.Green;
                                    break;
                                case 3:
                                    rlAw4.BackgroundColor = Config.Green;
                                    break;
                                case 4:
                                    rlAw5.BackgroundColor = Config.Green;
                                    break;
                            }
                        }

                        points = points + singlepoint;
                    }
                    else
                    {
                        if (showSolutions)
                        {
                            switch (i)
                            {
                                case 0:
                                    rlAw1.BackgroundColor = Config.Red;
                                    break;
                                case 1:
                                    rlAw2.BackgroundColor = Config.Red;
                                    break;
                                case 2:
                                    rlAw3.BackgroundColor = Config.Red;
                                    break;
                                case 3:
                                    rlAw4.BackgroundColor = Config.Red;
                                    break;
                                case 4:
                                    rlAw5.BackgroundColor = Config.Red;
                                    break;
                            }
                        }

                        points = points + negativepoint;
                    }
                }
                else // keine Antwort ausgewählt
                {
                    if (answers.ElementAt(i).Correct) // ist aber richtige Antwort!
                    {
                        if (showSolutions)
                        {
                            switch (i)
                            {
                                case 0:
                                    rlAw1.BackgroundColor = Config.Red;
                                    break;
                                case 1:
                                    rlAw2.BackgroundColor = Config.Red;
                                    break;
                                case 2:
                                    rlAw3.BackgroundColor = Config.Red;
                                    break;
                                case 3:
                                    rlAw4.BackgroundColor = Config.Red;
                                    break;
                                case 4:
                                    rlAw5.BackgroundColor = Config.Red;
                                    break;
                            }
                        }

                        points = points + negativepoint;
                    }
                    else // ist aber falsche Antwort!
                    {
                        // An unticked wrong answer is never coloured, so this only clears the row,
                        // even when solutions are not shown.
                        switch (i)
                        {
                            case 0:
                                rlAw1.BackgroundColor = Color.Transparent;
                                break;
                            case 1:
                                rlAw2.BackgroundColor = Color.Transparent;
                                break;
                            case 2:
                                rlAw3.BackgroundColor = Color.Transparent;
                                break;
                            case 3:
                                rlAw4.BackgroundColor = Color.Transparent;
                                break;
                            case 4:
                                rlAw5.BackgroundColor = Color.Transparent;
                                break;
                        }

                        points = points + singlepoint;
                    }
                }
            }

            // Negative sums count as 0. With four answers, two of them correct, ticking only the
            // two wrong ones gives -40, which is stored as 0. A fully correct set gives exactly
            // 100.
            points = Math.Max(0, points);
            TotalPoints += points;

            if (!QuestionPoints.ContainsKey(question))
                QuestionPoints[question] = points;

            if (showSolutions)
                SolutionsShown = true;
        }

        /// <summary>
        /// Either finishes the round or loads the question at questionIndex: picture, answers,
        /// topic title, cleared ticks, title counter and continue label. It is async void, so
        /// callers carry on before an image download or the result-page push completes.
        /// </summary>
        private async void setNextQuestion()
        {
            if (questionIndex >= questions.Count())
            {
                // The result page gets the accumulated totals and the per-question dictionary; in
                // online mode it also gets the game and user ids.
                PageResult pageResult = new PageResult(repo, topId, profId, mode, TotalPossiblePoints, TotalPoints, QuestionPoints);

                if (mode == QuizMode.RandomOnline)
                {
                    pageResult.gameId = gameId;
                    pageResult.gameUserId1 = gameUserId1;
                    pageResult.gameUserId2 = gameUserId2;
                }

                ResultPageShown = true;


                await Navigation.PushAsync(pageResult);

                return;
            }

            question = questions.ElementAt(questionIndex);

            // Loads the picture from the local store and asks Sync to fetch it first when the
            // store lacks it.
            if (question.Image_ID > 0)
            {
                try
                {
                    if (!repo.HasImage(question.Image_ID)) // Image-Cache
                    {
                        await ProfQuizMobileXF.Db.Sync.SyncSomeImages(repo, new int[] { question.Id });
                    }
                    SetImageButton(repo.GetImage(question.Image_ID).Data);
                }
                catch (Exception ex)
                {
                    // The question shows without its picture; showing it again fetches it again.
                    imgImage.Source = null;
                    await DisplayAlert("Fehler beim Laden der Daten vom Server", ex.Message, "OK");
                }
            }
            else
            {
                imgImage.Source = null;
            }

            answers = repo.getAnswersForQuestion(question.Id);
            // The topic is taken from each question, so in random mode lblTopic shows the topic of
            // the current question.
            top = repo.getTopic(question.Topic_ID);

            SetQuestionTexts();
            // Unlocks the ticks before they are reset for the new question.
            SolutionsShown = false;

            ResetCheckboxes();

            // Saves the position after each step so that LoadQuestions can resume it when this
            // topic is opened again.
            if (mode == QuizMode.TopicWithResults)
                AppSettings.LastQuestionIndex_Set(profId, topId, questionIndex);

            // The counter is one-based: index 0 of 12 questions reads "Frage 1/12".
            this.Title = "Frage " + (questionIndex + 1) + "/" + questions.Count();

            if (showSolutions)
                lblContinue.Text = "Antworten überprüfen";
            else
                lblContinue.Text = "nächste Frage";

            lblContinue.Text = lblContinue.Text.ToUpper();
        }

        private void ResetCheckboxes()
        {
            rlAw1.BackgroundColor = Color.Transparent;
            rlAw2.BackgroundColor = Color.Transparent;
            rlAw3.BackgroundColor = Color.Transparent;
            rlAw4.BackgroundColor = Color.Transparent;
            rlAw5.BackgroundColor = Color.Transparent;

            imgAw1.Source = ImageSource.FromFile("check0.png");
            imgAw2.Source = ImageSource.FromFile("check0.png");
            imgAw3.Source = ImageSource.FromFile("check0.png");
            imgAw4.Source = ImageSource.FromFile("check0.png");
            imgAw5.Source = ImageSource.FromFile("check0.png");

            for (int i = 0; i < AwChecked.Length; i++)
                AwChecked[i] = false;
        }

        private void SetImageButton(byte[] ImageData)
        {
            // The factory builds a new MemoryStream over the same bytes each time the source is
            // read, so imgSource can be shown here and again on PageImage.
            imgSource = ImageSource.FromStream(() =>
            {
                return new System.IO.MemoryStream(ImageData);
            });

            imgImage.Source = imgSource;
        }
        /// <summary>
        /// Id of the question on screen; it is only valid after setNextQuestion has set question.
        /// </summary>
        public int CurrentQiD { get { return question.Id; } }

        private void SetQuestionTexts()
        {
            lblTopic.Text = top.Title;
            lblQuestion.Text = question.Text;
            lblQid.Text = "QiD: " + question.Id;
            SetCheckBoxes();
        }

        /// <summary>
        /// Fills the answer labels from answers in order. Rows 4 and 5 are hidden when there is no
        /// answer for them. Rows 1 to 3 are never hidden, so with fewer than three answers they
        /// keep the text of the previous question. A count outside 3 to 5 is appended to the QiD
        /// label.
        /// </summary>
        public void SetCheckBoxes()
        {
            int answerCount = answers.Count();

            if (answerCount < 3 || answerCount > 5)
            {
                lblQid.Text = "QiD: " + question.Id + " (AnswCnt: " + answerCount + ")";
            }

            if (answerCount >= 1)
                lblAw1.Text = answers.ElementAt(0).Text;

            if (answerCount >= 2)
                lblAw2.Text = answers.ElementAt(1).Text;

            if (answerCount >= 3)
                lblAw3.Text = answers.ElementAt(2).Text;

            if (answerCount >= 4)
            {
                rlAw4.IsVisible = true;
                lblAw4.Text = answers.ElementAt(3).Text;
            }
            else
            {
                rlAw4.IsVisible = false;
                lblAw4.Text = "--";
            }

            if (answerCount >= 5)
            {
                rlAw5.IsVisible = true;
                lblAw5.Text = answers.ElementAt(4).Text;
            }
            else
            {
                rlAw5.IsVisible = false;
                lblAw5.Text = "--";
            }
        }

        /// <summary>
        /// Number of ticked rows; the continue tap refuses to score when this is 0.
        /// </summary>
        private int CheckedCount()
        {
            int r = 0;

            for (int i = 0; i < AwChecked.Length; i++)
                if (AwChecked[i])
                    r++;

            return r;
        }

        /// <summary>
        /// Size changes fire repeatedly, so the flag makes the iOS font reduction happen only once
        /// per page.
        /// </summary>
        private void slQuestion_SizeChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS && !iOsSizeSmallered)
            {
                lblTopic.FontSize -= 3;
                lblQuestion.FontSize -= 4;
                lblContinue.FontSize -= 4;
                lblAw1.FontSize -= 4;
                lblAw2.FontSize -= 4;
                lblAw3.FontSize -= 4;
                lblAw4.FontSize -= 4;
                lblAw5.FontSize -= 4;

                iOsSizeSmallered = true;
            }

        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Asks App to remove, by title, the option added in AddMenues, so it does not stay in the
        /// app menu after leaving this page.
        /// </summary>
        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            (Application.Current as App).MayRemoveToolbarOption("Von vorne beginnen");
        }

        /// <summary>
        /// Gives the label the row width minus its left offset on both sides, which keeps equal
        /// margins: a 300-wide row with the label at 20 yields 260. Rows 2 to 5 below follow the
        /// same rule.
        /// </summary>
        private void rlAw1_LayoutChanged(object sender, EventArgs e)
        {
            lblAw1.WidthRequest = rlAw1.Bounds.Width - lblAw1.Bounds.Left * 2;
        }

        private void rlAw2_LayoutChanged(object sender, EventArgs e)
        {
            lblAw2.WidthRequest = rlAw2.Bounds.Width - lblAw2.Bounds.Left * 2;
        }
        private void rlAw3_LayoutChanged(object sender, EventArgs e)
        {
            lblAw3.WidthRequest = rlAw3.Bounds.Width - lblAw3.Bounds.Left * 2;
        }
        private void rlAw4_LayoutChanged(object sender, EventArgs e)
        {
            lblAw4.WidthRequest = rlAw4.Bounds.Width - lblAw4.Bounds.Left * 2;
        }
        private void rlAw5_LayoutChanged(object sender, EventArgs e)
        {
            lblAw5.WidthRequest = rlAw5.Bounds.Width - lblAw5.Bounds.Left * 2;
        }
    }
}
