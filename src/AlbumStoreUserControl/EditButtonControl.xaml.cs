/*
 * A tappable edit button that shows an icon and either one line or two lines of text. On tap it
 * raises OnEditPressed. While a manipulation is in progress it shrinks its grid by 6 as press
 * feedback. SetText picks which text blocks are used, and TextLine1 reads back from whichever
 * block holds the first line.
 */
using AlbumStoreComp;
using System;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace AlbumStoreUserControl
{
    public sealed partial class EditButtonControl : UserControl
    {
        public EditButtonControl()
        {
            this.InitializeComponent();
        }
        public delegate void OnEditPressedHandler();
        public event OnEditPressedHandler OnEditPressed;

        public void SetText(string line1, string line2)
        {
            if (line1 == null)
                line1 = "";
            // A null or empty second line selects the single-line block, and the two-line blocks
            // are cleared so the getters see only one layout.
            if (line2 == null || line2 == "")
            {
                EditTextLine2.Text = "";
                EditTextLine1.Text = "";
                EditTextSimple.Text = line1;
            }
            else
            {
                EditTextSimple.Text = "";
                EditTextLine2.Text = line2;
                EditTextLine1.Text = line1;
            }
        }
        public String TextLine1
        {
            get
            {
                // For example, SetText("A", null) fills only EditTextSimple, so this returns "A"
                // and TextLine2 returns "".
                if (EditTextSimple.Text != "")
                    return EditTextSimple.Text;
                else
                    return EditTextLine1.Text;
            }
            private set { }
        }
        public String TextLine2
        {
            get
            {
                return EditTextLine2.Text;
            }
            private set { }
        }
        public ImageSource Icon
        {
            set
            {
                EditIcon.Source = value;
            }
        }

        private void OnEditTapped(object sender, TappedRoutedEventArgs e)
        {
            // With no subscribers a tap does nothing.
            if (OnEditPressed != null)
            {
                OnEditPressed();
            }
        }
        /// <summary>
        /// The grid is 56 while pressed and goes back to 62 on completion.
        /// </summary>
        private double m_NormalHeight = 62;
        private void onManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            EditGrid.Height = m_NormalHeight - 6;
        }

        private void onManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            EditGrid.Height = m_NormalHeight;
        }
    }
}
