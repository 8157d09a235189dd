namespace LandaNix.Controls
{
    /// <summary>
    /// The sign-in form's text box: the toolkit's WatermarkTextBox.
    /// </summary>
    public class WatermarkTextBox : Xceed.Wpf.Toolkit.WatermarkTextBox
    {
    }
}
