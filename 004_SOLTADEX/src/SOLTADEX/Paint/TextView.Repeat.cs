/*
 * Shows a rectangle holding a string and a font, reports property changes through callbacks and
 * opens an edit form when clicked a second time. The Content, TextFont and TextColor setters skip
 * equal values and otherwise invoke contentChanged or textFontChanged with the view ID. SetContent
 * and SetTextFont assign without invoking these callbacks. OnClick and Move share mouseDownBefore,
 * so editing starts only when a selected view is clicked again with no move in between.
 */
using System;
using System.Drawing;
using ESBasic;
using SOLTADEX.Paint.PaintException;
using System.ComponentModel;
using SOLTADEX.Passive;
using SOLTADEX.Utilities;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 文本视图
    /// </summary>
    [Serializable]
    public class TextView : BaseRectangleView
    {
        /// <summary>
        /// Set to true at the end of every OnClick and cleared by Move.
        /// </summary>
        bool mouseDownBefore;

        string content;

        /// <summary>
        /// 类型。
        /// </summary>
        public override ViewType ViewType => ViewType.Text;

        /// <summary>
        /// 文本。
        /// </summary>
        [Browsable(false)]
        public override string Content {
            get {
                return content;
            }
            set {
                // An equal value returns early, so contentChanged fires only on a real change.
                if (value == content)
                {
                    return;
                }

                content = value;
                contentChanged?.Invoke(this.ID, value);
            }
        }

        /// <summary>
        /// 设置文本。
        /// </summary>
        /// <param name="newContent">新文本。</param>
        public override void SetContent(string newContent)
        {
            // Unlike the Content setter, this skips the equality check and does not invoke
            // contentChanged.
            content = newContent;
        }

        /// <summary>
        /// 设置文本字体。
        /// </summary>
        /// <param name="newFont">新文本字体。</param>
        public override void SetTextFont(TextFont newFont)
        {
            textFont = newFont;
        }

        TextFont textFont;

        /// <summary>
        /// 文本字体。
        /// </summary>
        [Category("属性")]
        [DisplayName("字体")]
        public override TextFont TextFont
        {
            get
            {
                return textFont;
            }
            set
            {
                // An equal font returns early without invoking textFontChanged.
                if (textFont.Equals(value))
                {
                    return;
                }

                textFont = value;
                textFontChanged?.Invoke(this.ID, textFont);
            }
        }

        /// <summary>
        /// 是否允许旋转。
        /// </summary>
        public override bool AllowRotate => false;

        /// <summary>
        /// 文本颜色。
        /// </summary>
        [Category("属性")]
        [DisplayName("文本颜色")]
        public Color TextColor
        {
            get
            {
                return textFont.Color;
            }
            set
            {
                if (value == textFont.Color)
                {
                    return;
                }
                // The colour is changed inside the stored font, and the whole font is then passed
                // to textFontChanged.
                textFont.Color = value;
                if(textFontChanged != null)
                {
                    textFontChanged(this.ID, textFont);
                }
            }
        }

        /// <summary>
        /// 视图被选择后的鼠标点击事件。
        /// </summary>
        /// <param name="panel">由具体框架提供的画板。</param>
        /// <param name="transformatter">坐标转换工具。</param>
        public override void OnClick(IPaintPanel panel, CoordinateTransformatter transformatter)
        {
            base.OnClick(panel,transformatter);
            // A first click only sets mouseDownBefore. A later click opens the editor if the view
            // is selected and has not moved since.
            if(this.Selected && mouseDownBefore)
            {
                // The form is placed over the view at its transformed bounds, turned into screen
                // coordinates, and takes the same size.
                var rect = transformatter.AntiTranslate(this.Bounds);
                var form = panel.CreateTextEditForm(this.Content, this.textFont);

                // Text can arrive both through this event and through InputString after
                // ShowDialog. The equality check in Content keeps an equal repeated value from
                // firing contentChanged again.
                form.InputStringGot += this.OnInputStringGot;
                form.Location = panel.PointToScreen(rect.Location);
                form.Size = rect.Size;
                if(form.ShowDialog())
                {
                    this.Content = form.InputString;
                    this.Selected = false;
                }
            }
            // Set after the check, so the current click can only enable the next one.
            mouseDownBefore = true;
        }

        void OnInputStringGot(string input)
        {
            Content = input;
            this.Selected = false;
        }

        /// <summary>
        /// 平移当前视图。
        /// </summary>
        /// <param name="deltX">水平变化量。</param>
        /// <param name="deltY">垂直变化量。</param>
        public override void Move(int deltX, int deltY)
        {
            base.Move(deltX,deltY);
            // Dragging the view cancels the pending edit click.
            mouseDownBefore = false;
        }

        /// <summary>
        /// 绘制视图。
        /// </summary>
        /// <param name="g">绘图类。</param>
        public override void Draw(Passive.ISysRender g)
        {
            // The view is drawn in this order: border, fill, text inside Rectangle, then the
            // selection boundary.
            g.DrawRectangle(this.LineColor, this.Rectangle, this.LineWidth,this.LineDash);
            g.FillRectangle(this.FilledColor, this.Rectangle);
            g.DrawString(this.TextColor,textFont.FontName,textFont.FontSize,this.Rectangle,content);
            DrawBoundaryOnSelected(g);
        }
    }
}
