namespace SharedWebAPI.Models {
    /// <summary>
    /// Feedback a user sends from the web client.
    /// </summary>
    public class FeedbackDTO {
    }
}
