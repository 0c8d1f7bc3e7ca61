/*
 * A CPF control that shows a remote desktop session by wrapping a DynamicDesktopConnector and
 * drawing its output in a full-size DesktopPanel. InitializeComponent builds a grid that holds the
 * panel. Outside design mode, InitCtrlProperty then looks the panel up by name, sets it as the
 * connector's viewer and subscribes to the connector's ConnectEnded and Disconnected events. Those
 * events are raised again through this control's own events, whose handler lists are updated
 * without locks. Connected, BeginConnect and Disconnect pass straight through to the connector.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Passive.RemoteDesktop;

namespace SOLTADEX.Cpf
{
    [CPF.Design.DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class DesktopConnector : Control
    {
        /// <summary>
        /// The panel must already be in the tree when InitCtrlProperty runs, because it is found by
        /// name rather than kept as a reference here; in design mode the connector gets no viewer
        /// and no event wiring.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.IsAntiAlias = true;
            this.CommandContext = this;
            this.Background = Color.White;
            this.CommandContext = this;
            this.Size = SizeField.Fill;
            this.Children.Add(new Grid()
            {
                Size = SizeField.Fill,
                Background = Color.Transparent,
                Children =
                {
                    new DesktopPanel(){Size = SizeField.Fill,Name="VideoPanel",PresenterFor=this},
                }
            });
            if (!this.DesignMode)
            {
                this.InitCtrlProperty();
            }
        }

        #region Property

        DesktopPanel videoPanel;
        /// <summary>
        /// Created with the control, so it exists even in design mode, though it is only usable
        /// once InitCtrlProperty has wired it.
        /// </summary>
        DynamicDesktopConnector desktopConnector = new DynamicDesktopConnector();
        public DynamicDesktopConnector Core => this.desktopConnector;
        public DesktopPanel VideoPanel => this.videoPanel;

        #endregion

        #region Initialize

        private void InitCtrlProperty()
        {
            // The name passed here must match the Name given to the panel in InitializeComponent.
            this.videoPanel = this.FindPresenterByName<DesktopPanel>("VideoPanel");

            this.desktopConnector.SetViewer(this.videoPanel);
            this.desktopConnector.ConnectEnded += this.OnConnectEnded;
            this.desktopConnector.Disconnected += this.OnDisconnected;
        }

        #endregion

        #region Events

        #region Change-Notification

        private ESBasic.CbGeneric<string, ConnectResult> connectEndedHandler;

        public bool Connected => this.desktopConnector.Connected;
        /// <summary>
        /// 连接请求的回调
        /// </summary>
        public event ESBasic.CbGeneric<string, ConnectResult> ConnectEnded
        {
            add
            {
                // Compare-and-swap loop: combine with a snapshot, store only if the field still
                // holds that snapshot, otherwise retry with the newer value so a concurrent
                // subscription is not lost.
                ESBasic.CbGeneric<string, ConnectResult> oriValue = connectEndedHandler;
                ESBasic.CbGeneric<string, ConnectResult> comparand;
                do
                {
                    comparand = oriValue;
                    ESBasic.CbGeneric<string, ConnectResult> newValue = (ESBasic.CbGeneric<string, ConnectResult>)Delegate.Combine(comparand, value);
                    oriValue = System.Threading.Interlocked.CompareExchange(ref connectEndedHandler, newValue, comparand);
                } while ((object)oriValue != (object)comparand);
            }
            remove
            {
                ESBasic.CbGeneric<string, ConnectResult> oriValue = connectEndedHandler;
                ESBasic.CbGeneric<string, ConnectResult> comparand;
                do
                {
                    comparand = oriValue;
                    // Delegate.Remove returns the list unchanged if the handler is absent, so
                    // removing an unknown handler has no effect.
                    ESBasic.CbGeneric<string, ConnectResult> newValue = (ESBasic.CbGeneric<string, ConnectResult>)Delegate.Remove(comparand, value);
                    oriValue = System.Threading.Interlocked.CompareExchange(ref connectEndedHandler, newValue, comparand);
                } while ((object)oriValue != (object)comparand);
            }
        }
        private ESBasic.CbGeneric<string, ConnectorDisconnectedType> disconnectedHandler;

        public event ESBasic.CbGeneric<string, ConnectorDisconnectedType> Disconnected
        {
            add
            {
                // Same lock-free pattern as ConnectEnded, applied to the disconnect handler list.
                ESBasic.CbGeneric<string, ConnectorDisconnectedType> oriValue = disconnectedHandler;
                ESBasic.CbGeneric<string, ConnectorDisconnectedType> comparand;
                do
                {
                    comparand = oriValue;
                    ESBasic.CbGeneric<string, ConnectorDisconnectedType> newValue = (ESBasic.CbGeneric<string, ConnectorDisconnectedType>)Delegate.Combine(comparand, value);
                    oriValue = System.Threading.Interlocked.CompareExchange(ref disconnectedHandler, newValue, comparand);
                } while ((object)oriValue != (object)comparand);
            }
            remove
            {
                ESBasic.CbGeneric<string, ConnectorDisconnectedType> oriValue = disconnectedHandler;
                ESBasic.CbGeneric<string, ConnectorDisconnectedType> comparand;
                do
                {
                    comparand = oriValue;
                    ESBasic.CbGeneric<string, ConnectorDisconnectedType> newValue = (ESBasic.CbGeneric<string, ConnectorDisconnectedType>)Delegate.Remove(comparand, value);
                    oriValue = System.Threading.Interlocked.CompareExchange(ref disconnectedHandler, newValue, comparand);
                } while ((object)oriValue != (object)comparand);
            }
        }

        #endregion

        private void OnDisconnected(string e, ConnectorDisconnectedType s)
        {
            // Reading the field once means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            ESBasic.CbGeneric<string, ConnectorDisconnectedType> oriValue = this.disconnectedHandler;
            if (oriValue != null)
            {
                oriValue.Invoke(e, s);
            }
        }

        private void OnConnectEnded(string e, ConnectResult s)
        {
            // Local copy for the same reason as in OnDisconnected; with no subscribers the
            // connector's event is dropped.
            var cb = this.connectEndedHandler;
            if (cb == null)
                return;
            cb(e, s);
        }

        public void BeginConnect(string destUserID)
        {
            // Forwards only the target user ID; nothing here checks Connected first.
            this.desktopConnector.BeginConnect(destUserID);
        }

        public void Disconnect()
        {
            this.desktopConnector.Disconnect();
        }

        #endregion
    }
}
