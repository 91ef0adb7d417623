namespace Bellanor
{
    /// <summary>
    /// A section of the debug overlay: its name, its navigation button, its content, and the
    /// calls when it is selected or left.
    /// </summary>
    public interface IDebugMenuSection
    {
        string SectionName { get; }
        bool DrawNavigationButton();
        void DrawMainGUI();
        void Selected();
        void Deselected();
    }
}
