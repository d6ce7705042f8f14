namespace MivoNor.UI
{
    /// <summary>
    /// Opens over the current screen: the screen manager keeps CurrentScreen and reports
    /// HasModalOpen until the modal is closed.
    /// </summary>
    public class UIModal : UIScreen
    {
        /// <summary>
        /// Neither flag changes how the modal opens.
        /// </summary>
        public void OpenSelf(bool isSilent = false, bool isForCustomDeckBuilder = false)
        {
            base.OpenSelf();
        }
    }
}
