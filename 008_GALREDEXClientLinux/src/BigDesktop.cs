using System;
using CPF;
using CPF.Controls;

namespace GALREDEX.ClientLinux
{
    /// <summary>
    /// The window that shows a member's shared desktop. While it is open the main window's
    /// full-screen desktop button is off, so the same desktop is not opened twice.
    /// </summary>
    public class BigDesktop : Window
    {
        private string desktopID;
        private MultiVideoChatContainer container;
        private SOLTADEX.Cpf.DesktopConnector desktopConnector = new SOLTADEX.Cpf.DesktopConnector() { Size = SizeField.Fill };

        public BigDesktop(string _desktopID, MultiVideoChatContainer _container)
        {
            this.desktopID = _desktopID;
            this.container = _container;
            this.Closed += new EventHandler(BigDesktop_Closed);
        }

        public string DesktopID
        {
            get { return this.desktopID; }
        }

        protected override void InitializeComponent()
        {
            this.LoadStyleFile("res://GALREDEX.ClientLinux/Stylesheet1.css");
            this.Title = string.Format("{0}的共享桌面", this.desktopID);
            this.Width = 1024;
            this.Height = 768;
            this.CanResize = true;
            this.Background = CPF.Drawing.Color.Black;
            this.Children.Add(new WindowFrame(this, new Panel { Size = SizeField.Fill, Name = "desktopHost", PresenterFor = this, Children = { this.desktopConnector } }) { MaximizeBox = true, MinimizeBox = true });
            if (!this.DesignMode)
            {
                this.desktopConnector.BeginConnect(this.desktopID);
            }
        }

        private void BigDesktop_Closed(object sender, EventArgs e)
        {
            this.desktopConnector.Disconnect();
            this.container.DeskTopBtnHitTestVisibleChange(true);
        }
    }
}
