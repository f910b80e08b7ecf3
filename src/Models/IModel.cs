namespace ProfQuizMobileXF.Models
{
    /// <summary>
    /// Marks the rows that Repo stores and Sync loads from the server.
    /// </summary>
    public interface IModel
    {
    }
}
