using VelriRen.Data;

namespace VelriRen.UI.Model
{
    /// <summary>
    /// Interface for receiving UI events on a form
    /// </summary>
    public interface IFormListener
    {
        void ShowUserPrompt(string title, string msg);

        void OnFormEvent(string formId, DataMessage message);

        /// <summary>
        /// finished is true when done, false when closed by back.
        /// </summary>
        void CloseForm(string formId, bool finished);
    }
}
