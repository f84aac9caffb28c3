/*
 * Generic prompt with two lines of text and one button whose caption is passed in; clicking the
 * button invokes the supplied action.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace valviRel.Launcher
{
    public partial class SingleButtonWindow : Window
    {
        private readonly Action _onContinue;
        public SingleButtonWindow(Action onContinue, string line1, string line2, string buttonText)
        {
            _onContinue = onContinue;
            // InitializeComponent creates the text blocks, so it must run before they are filled.
            InitializeComponent();
            Line1.Text = line1;
            Line2.Text = line2;
            ButtonText.Text = buttonText;
        }

        private void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            _onContinue.Invoke();
        }
    }
}
