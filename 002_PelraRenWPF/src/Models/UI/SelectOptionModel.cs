/*
 * Pairs a display label with an integer value; ToString returns the label, so a control that shows
 * the object directly displays its text.
 */
namespace PelraRen.WPF.Models.UI
{
    public class SelectOptionModel
    {
        public string Label { get; set; } = null!;
        public int Value { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }
}
