/*
 * Checks the main window without a charger attached. It opens on the Charge screen showing the
 * not-connected USB image, each main label brings up its own screen, and the close label hides the
 * window.
 */
using System.Windows.Forms;
using Xunit;

namespace ChargeMaster3.Tests
{
	public class WindowTests
	{
		[Fact]
		public void OpensOnTheChargeScreenAndEachButtonShowsItsScreen()
		{
			Ui.Run(() =>
			{
				using (App app = new App(false))
				{
					Assert.Same(app.Charge, app.Shown);
					Assert.True(App.Same(app.Get<Label>("label_usbstate").Image, ResourceImage.Usb_NotConnect));
					app.Press("label_SystemMain");
					Assert.Same(app.System, app.Shown);
					app.Press("label_ProgramMain");
					Assert.Same(app.Get<ProgramWindow>("proForm"), app.Shown);
					app.Press("label_HelpMain");
					Assert.Same(app.Get<HelpWindow>("helpForm"), app.Shown);
					app.Press("label_ChargeMain");
					Assert.Same(app.Charge, app.Shown);

					App.Click(app.Get<Label>("label_FormClose"));
					Ui.WaitFor(() => !app.Window.Visible);
				}
			});
		}
	}
}
