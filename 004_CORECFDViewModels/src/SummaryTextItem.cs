/*
 * Pairs a category name with lines of text, and ContentString joins those lines with
 * Environment.NewLine each time it is read.
 */
namespace CORE.CFD.ViewModels
{
    public class SummaryTextItem
    {
        public string Name { get; set; }

        public List<string> Content { get; set; }

        public string ContentString
        {
            get => this.ConvertToString();
        }

        public SummaryTextItem(string category, List<string> content)
        {
            this.Name = category;
            this.Content = new List<string>();
            this.Content = content;
        }

        private string ConvertToString()
        {
            // For ["a", "b"] on Windows this yields "a\r\nb"; a null Content makes string.Join
            // throw ArgumentNullException.
            return string.Join(Environment.NewLine, this.Content);
        }
    }
}
