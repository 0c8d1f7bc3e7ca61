/*
 * Embeds a camera video connection in a CPF UI by wrapping a DynamicCameraConnector and showing
 * its video in a CameraPanel child that fills the control. InitializeComponent builds the grid and
 * panel. Outside design mode, InitializeComponent2 then looks up that panel, hands it to the core
 * as the viewer, and subscribes to the core's Disconnected and ConnectEnded events. Those two
 * events are re-raised through this control's own events, while Connected, BeginConnect and
 * Disconnect forward straight to the core.
 */
using System.Diagnostics;
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Input;
using CPF.Animation;
using CPF.Styling;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Video;
using ESBasic;

namespace SOLTADEX.Cpf
{
    [CPF.Design.DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class CameraConnector : CPF.Controls.Control
    {
        /// <summary>
        /// Created at field initialization, so Core is usable even in design mode, but its events
        /// are wired only by InitializeComponent2.
        /// </summary>
        private DynamicCameraConnector core = new DynamicCameraConnector();
        private CameraPanel videoPanel;

        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.IsAntiAlias = true;
            this.Size = CPF.SizeField.Fill;

            this.Background = CPF.Drawing.Color.White;
            CPF.Controls.Grid grid;
            this.Children.Add(grid = new CPF.Controls.Grid()
            {
                Size = CPF.SizeField.Fill,
                Background = CPF.Drawing.Color.Transparent,
            });

            grid.Children.Add(new CameraPanel() { Size = SizeField.Fill, Name = "videoPanel", PresenterFor = this });

            if (!this.DesignMode)
            {
                InitializeComponent2();
            }
        }

        private void InitializeComponent2()
        {
            // The lookup depends on the Name "videoPanel" and PresenterFor = this set in
            // InitializeComponent; both must stay in step with this string.
            videoPanel = base.FindPresenterByName<CameraPanel>("videoPanel");
            core.Disconnected += Core_Disconnected;
            core.SetViewer(videoPanel);
            core.ConnectEnded += Core_ConnectEnded;
        }
        #region 属性,方法,事件
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<string, ConnectResult> connectEnded;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric<string, ConnectorDisconnectedType> disconnected;

        public bool Connected
        {
            get { return this.core.Connected; }
        }
        /// <summary>
        /// Subscribers are kept in the private field and called only by Core_ConnectEnded, so
        /// nothing fires in design mode where the core handlers are never attached.
        /// </summary>
        public event CbGeneric<string, ConnectResult> ConnectEnded
        {
            add { this.connectEnded += value; }

            remove { this.connectEnded -= value; }
        }
        public event CbGeneric<string, ConnectorDisconnectedType> Disconnected
        {
            add { this.disconnected += value; }

            remove { this.disconnected -= value; }
        }

        public DynamicCameraConnector Core
        {
            get { return this.core; }
        }
        public CameraPanel VideoPanel
        {
            get { return this.videoPanel; }
        }
        public void BeginConnect(string destUserID)
        {
            this.core.BeginConnect(destUserID);
        }
        public void Disconnect()
        {
            this.core.Disconnect();
        }
        #endregion


        private void Core_Disconnected(string lastEnterUserID, ConnectorDisconnectedType disconnectedType)
        {
            // The null-conditional call makes a disconnect with no subscribers a no-op.
            this.disconnected?.Invoke(lastEnterUserID, disconnectedType);
        }
        private void Core_ConnectEnded(string destUserID, ConnectResult result)
        {
            // The switch from the fill mode (ScaleToFill) to the whole-picture mode (Scale) happens
            // only when the sender is an iPhone or iPad client (IOS, as the client's VideoPanel
            // does) and the connect succeeded. Failed connects and any other draw mode are left
            // unchanged.
            if (this.core.OwnerMachineType == MachineType.IOS)//自己是发送端
            {
                if (result == ConnectResult.Succeed && this.Core.VideoDrawMode == VideoDrawMode.ScaleToFill)
                {
                    this.Core.VideoDrawMode = VideoDrawMode.Scale;
                }
            }

            // Raised after the draw-mode adjustment, so handlers already see the final
            // VideoDrawMode.
            this.connectEnded?.Invoke(destUserID, result);
        }
    }
}
