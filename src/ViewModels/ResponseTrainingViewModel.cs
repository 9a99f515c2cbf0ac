namespace MelveLia.ViewModels
{
    /// <summary>
    /// The training pages' text is in their markup; they bind nothing of their own yet.
    /// </summary>
    public class ResponseTrainingViewModel : BaseViewModel
    {
    }
}
