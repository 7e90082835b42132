/*
 * Opens Form1 without installing and checks that setup.ini sets its caption and that Cancel closes
 * it.
 */
using System.Windows.Forms;
using Xunit;

namespace Setup.Tests
{
    public class SetupWindowTests
    {
        [Fact]
        public void ShownWindowTakesTheCaptionFromSetupIni()
        {
            StandInMachine.Lay();
            using (Form1 form = new Form1())
            {
                form.Show();

                Assert.Equal(StandInMachine.Caption, form.Text);
                // The status window takes the same caption once Form1 is shown.
                Assert.Equal(StandInMachine.Caption, StandInMachine.Field<StatusForm>(form, "m_statusForm").Text);
                Assert.Equal("Install", StandInMachine.Field<Button>(form, "OnInstallButton").Text);
            }
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            StandInMachine.Lay();
            Form1 form = new Form1();
            form.Show();

            StandInMachine.Field<Button>(form, "OnCancelButton").PerformClick();

            // A shown form that is closed gets disposed, so IsDisposed proves that Cancel closed
            // it.
            Assert.True(form.IsDisposed);
        }
    }
}
