/*
 * A confirm/cancel prompt for deleting a profile; it reports the choice through Confirmed, passing
 * true for OK and false for Cancel.
 */
namespace TordaVan.UserControls.GlobalProfile
{
    public partial class DeletePopupControl
    {
        public event EventHandler<bool>? Confirmed;

        public DeletePopupControl()
        {
            InitializeComponent();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, true);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, false);
        }
    }
}
