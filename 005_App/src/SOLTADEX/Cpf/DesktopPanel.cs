/*
 * Hosts a scrollable desktop view. InitializeComponent builds a full-size grid holding a
 * ScrollViewer whose content is a DesktopInnerPanel. Outside design mode it then looks both
 * controls up by name and binds the inner panel to the scroll viewer. GetInnerPanel hands that
 * inner panel out to callers.
 */
namespace SOLTADEX.Cpf
{
    using CPF;
    using CPF.Drawing;
    using CPF.Input;
    using CPF.Controls;

    using SOLTADEX.Passive;
    using SOLTADEX.Passive.RemoteDesktop;
    using SOLTADEX.Passive.WhiteBoard;
    using System.Runtime.CompilerServices;
    using CanvasRendering;
    using ESBasic;
    using CPF.Imaging;
    using Imaging;
    using CPF.Platform;
    using Dialogs;
    using Image = CPF.Drawing.Image;
    using CPF.Diagnostics;

    [CPF.Design.DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class DesktopPanel : Control, IDesktopPanelBox
    {

        #region 控件变量

        private ScrollViewer _scrollViewer;
        private DesktopInnerPanel _innerStack;

        #endregion


        protected override void InitializeComponent()
        {
            IsAntiAlias = true;
            this.CommandContext = this;
            Background = Color.White;
            CommandContext = this;
            Size = SizeField.Fill;
            UIElementCollection uIElementCollection = Children;
            uIElementCollection.Add(new Grid()
            {
                Size = SizeField.Fill,
                Background = Color.Transparent,
                Children =
              {
                  new ScrollViewer() {
                      Size = SizeField.Fill,
                      Name = "scrollViewer",
                      PresenterFor=this,
                      Background = Color.Transparent,
                      Content = new DesktopInnerPanel(){Width=140,Height=140,MarginLeft=0,MarginTop=0,
                          Name="innerStack",
					PresenterFor=this
				}}
              }
            });

            if (!DesignMode)
            {
                FindControl();
            }
        }






        private void FindControl()
        {
            // The lookup names must match the Name values set in InitializeComponent.
            _scrollViewer = FindPresenterByName<ScrollViewer>("scrollViewer");
            _innerStack = FindPresenterByName<DesktopInnerPanel>("innerStack");

            _innerStack.BindScrollViewer(_scrollViewer);
        }

        /// <summary>
        /// Returns null in design mode, because FindControl is skipped there and the field keeps
        /// its default.
        /// </summary>
        public IDesktopPanel GetInnerPanel()
        {
            return _innerStack;
        }



    }
}
