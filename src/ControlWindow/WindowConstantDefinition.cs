namespace WindowConstantDefinition
{
    /// <summary>
    /// Sub-window contents that SubWindow.UpdateUI refreshes after device events.
    /// </summary>
    public interface IUsrCtrlProperty
    {
        void UpdateUI();
    }
}
