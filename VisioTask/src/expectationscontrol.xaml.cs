using System;
using System.Windows;
using System.Windows.Controls;
using DataProviders;
using System.Windows.Markup;

namespace VisioTask
{
    public partial class ExpectationsControl : UserControl
    {
        public string expectation
        {
            get { return textExpectations.Text; }
            set { textExpectations.Text = value; }
        }
        public ExpectationsControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "ExpectationsControl", true); }
        }

        /// <summary>
        /// The text box is laid out first, then given focus with its text selected, so typing
        /// replaces the existing expectation.
        /// </summary>
        private void expControl_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                textExpectations.UpdateLayout();
                    textExpectations.Focus();
                    textExpectations.SelectAll();
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "expControl_GotFocus", true); }
        }

        /// <summary>
        /// The tab index is set on the inner text box because that element receives keyboard focus.
        /// </summary>
        public void SetTabIndex(int tabIndex)
        {
            try
            {
                textExpectations.TabIndex = tabIndex;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "SetTabIndex", true); }
        }
    }
}
