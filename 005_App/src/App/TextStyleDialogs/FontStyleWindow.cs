/*
 * Builds a dialog for picking a font size, a palette colour and a regular, italic or bold style,
 * and stores the picks in two fields that GetCurrentFont and GetCurrentColor return.
 * InitializeComponent builds the controls in code, names four of them with PresenterFor, fetches
 * them back into fields and wires the handlers. Clicking the colour preview hides it and opens the
 * colour drop-down. Picking a palette button closes the drop-down, shows the preview again and
 * selects that button, which updates the colour and the swatch. The confirm button sets
 * DialogResult to true and closes the window.
 */
using System;
using System.Collections;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using Resources;
using Localization;

namespace App.TextStyleDialogs
{
  internal class FontStyleWindow : Window
  {
    /// <summary>
    /// Stays null until a size is chosen, and the style handler builds its new font from this
    /// font's family and size.
    /// </summary>
    private Font selectedFont;
    private System.Drawing.Color selectedColor;
    private ComboBox colorComboBox;
    private Border colorBorder;
    private Border colorSwatch;
    private Button okButton;

    internal Font GetCurrentFont()
    {
      return selectedFont;
    }

    internal System.Drawing.Color GetCurrentColor()
    {
      return selectedColor;
    }

    /// <summary>
    /// The named-control lookups come after the tree is attached to the window. In design mode the
    /// method returns before them, so the four control fields and both combo box handlers stay
    /// unset.
    /// </summary>
    protected override void InitializeComponent()
    {
      IsAntiAlias = true;
      CommandContext = this;
      Width = 280;
      Height = 230;
      Title = ResourceCipher.ReadEmbeddedString(2620);

      Grid root = new Grid { Size = SizeField.Fill };
      Grid background = new Grid { Background = Color.White, Size = SizeField.Fill };
      Grid content = new Grid
      {
        Height = 180,
        Width = ResourceCipher.ReadEmbeddedString(140),
        MarginBottom = 0,
        Background = Color.White
      };

      StackPanel sizeRow = new StackPanel { MarginLeft = 20, MarginTop = 10, Orientation = Orientation.Horizontal };
      sizeRow.Children.Add(new TextBlock { Text = ResourceCipher.ReadEmbeddedString(2634) });
      ComboBox sizeList = new ComboBox { MarginLeft = 10, Width = 100, Height = 26, SelectedIndex = 5 };
      int[] fontSizeNameIds = { 2648, 2656, 2666, 2674, 2684, 2692, 2702, 2710, 2718, 2728, 2736, 2746, 2754, 2764, 2772, 2780 };
      foreach (int id in fontSizeNameIds)
      {
        sizeList.Items.Add(ResourceCipher.ReadEmbeddedString(id));
      }
      sizeList.Commands.Add(ResourceCipher.ReadEmbeddedString(2790), (sender, args) => FontSizeComboBox_SelectionChanged(sender, (EventArgs)args));
      sizeRow.Children.Add(sizeList);
      content.Children.Add(sizeRow);

      StackPanel colorRow = new StackPanel { MarginLeft = 20, MarginTop = 60, Orientation = Orientation.Horizontal };
      colorRow.Children.Add(new TextBlock { Text = ResourceCipher.ReadEmbeddedString(2826) });
      Grid colorGrid = new Grid();
      ComboBox colorList = new ComboBox
      {
        MarginLeft = 10,
        Width = 100,
        Height = 26,
        SelectedIndex = 3,
        Name = ResourceCipher.ReadEmbeddedString(2840),
        PresenterFor = this
      };
      // classes, tool tip and tag (colour code) of each palette button
      int[,] colorButtonIds =
      {
        { 382, 410, 2860 },
        { 416, 444, 2896 },
        { 450, 478, 2914 },
        { 484, 512, 2932 },
        { 518, 546, 2950 },
        { 552, 580, 2968 },
        { 586, 614, 2986 },
        { 620, 648, 3004 },
        { 654, 682, 3022 },
        { 688, 716, 3040 },
        { 724, 752, 3058 },
        { 758, 786, 3076 },
        { 794, 822, 3094 },
        { 830, 858, 3112 },
        { 866, 894, 3130 }
      };
      for (int i = 0; i < colorButtonIds.GetLength(0); i++)
      {
        Button colorButton = new Button
        {
          Classes = ResourceCipher.ReadEmbeddedString(colorButtonIds[i, 0]),
          Width = 50,
          Height = 25,
          MarginLeft = 7,
          MarginBottom = 4,
          ToolTip = ResourceCipher.ReadEmbeddedString(colorButtonIds[i, 1]),
          Tag = ResourceCipher.ReadEmbeddedString(colorButtonIds[i, 2])
        };
        if (i == 0)
        {
          colorButton.MarginTop = 1;
        }
        colorButton.Commands.Add(ResourceCipher.ReadEmbeddedString(2878), (sender, args) => ColorButton_MouseDown(sender, (MouseButtonEventArgs)args));
        colorList.Items.Add(colorButton);
      }
      colorList.Commands.Add(ResourceCipher.ReadEmbeddedString(2790), (sender, args) => UpdateColorFromSelection(sender, (EventArgs)args));
      colorGrid.Children.Add(colorList);

      Border colorDisplay = new Border
      {
        BorderFill = ResourceCipher.ReadEmbeddedString(3148),
        BorderThickness = ResourceCipher.ReadEmbeddedString(3166),
        BorderType = BorderType.BorderThickness,
        CornerRadius = ResourceCipher.ReadEmbeddedString(3172),
        Width = 100,
        Height = 27,
        MarginLeft = 10,
        Background = Color.White,
        Name = ResourceCipher.ReadEmbeddedString(3178),
        PresenterFor = this
      };
      Grid displayGrid = new Grid { Size = SizeField.Fill };
      displayGrid.Children.Add(new Border
      {
        IsAntiAlias = true,
        Name = ResourceCipher.ReadEmbeddedString(3210),
        PresenterFor = this,
        CornerRadius = ResourceCipher.ReadEmbeddedString(3230),
        Background = Color.Red,
        BorderType = BorderType.BorderThickness,
        Width = 40,
        Height = 20,
        MarginLeft = 3
      });
      displayGrid.Children.Add(new Picture
      {
        Source = ResourceCipher.ReadEmbeddedString(3236),
        Stretch = Stretch.UniformToFill,
        Width = 14,
        Height = 10,
        MarginRight = 5
      });
      colorDisplay.Child = displayGrid;
      colorDisplay.Commands.Add(ResourceCipher.ReadEmbeddedString(2878), (sender, args) => SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new ESBasic.CbGeneric(OpenColorDropDown)));
      colorGrid.Children.Add(colorDisplay);
      colorRow.Children.Add(colorGrid);
      content.Children.Add(colorRow);

      StackPanel styleRow = new StackPanel { MarginLeft = 20, MarginTop = 110, Orientation = Orientation.Horizontal };
      styleRow.Children.Add(new TextBlock { Text = ResourceCipher.ReadEmbeddedString(3320) });
      ComboBox styleList = new ComboBox { MarginLeft = 10, Width = 100, Height = 26, SelectedIndex = 0 };
      styleList.Items.Add(ResourceCipher.ReadEmbeddedString(3334));
      styleList.Items.Add(ResourceCipher.ReadEmbeddedString(3346));
      styleList.Items.Add(ResourceCipher.ReadEmbeddedString(3354));
      styleList.Commands.Add(ResourceCipher.ReadEmbeddedString(2790), (sender, args) => FontStyleComboBox_SelectionChanged(sender, (EventArgs)args));
      styleRow.Children.Add(styleList);
      content.Children.Add(styleRow);

      Button confirmButton = new Button
      {
        Classes = ResourceCipher.ReadEmbeddedString(2034),
        Cursor = Cursors.Hand,
        Content = ResourceCipher.ReadEmbeddedString(3362),
        MarginBottom = 6,
        MarginRight = 6,
        Name = ResourceCipher.ReadEmbeddedString(3370),
        PresenterFor = this,
        Width = 40,
        Height = 26
      };
      confirmButton.Commands.Add(ResourceCipher.ReadEmbeddedString(360), (sender, args) =>
      {
        DialogResult = true;
        Close();
      });
      content.Children.Add(confirmButton);

      background.Children.Add(content);
      root.Children.Add(background);
      Children.Add(new WindowFrame(this, root));

      if (DesignMode)
      {
        return;
      }

      colorComboBox = FindPresenterByName<ComboBox>(ResourceCipher.ReadEmbeddedString(2840));
      colorBorder = FindPresenterByName<Border>(ResourceCipher.ReadEmbeddedString(3178));
      colorSwatch = FindPresenterByName<Border>(ResourceCipher.ReadEmbeddedString(3210));
      okButton = FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(3370));
      LoadStyleFile(ResourceCipher.ReadEmbeddedString(902), false);
      colorComboBox.LostFocus += ColorComboBox_LostFocus;
      colorComboBox.SelectionChanged += ColorComboBox_SelectionChanged;
    }

    private void ColorComboBox_SelectionChanged(object sender, EventArgs e)
    {
      // Only the first selected palette button is used, and with nothing selected the colour is
      // left unchanged.
      IList items = ObjectExtenstions.ToItems(colorComboBox.SelectedItems);
      Button button = null;
      foreach (Button item in items)
      {
        button = item;
        break;
      }

      if (button == null)
      {
        return;
      }

      // Tag holds each button's colour code. It is parsed as an HTML colour for the returned value
      // and also assigned as a brush to the swatch.
      string color = button.Tag.ToString();
      selectedColor = System.Drawing.ColorTranslator.FromHtml(color);
      colorSwatch.Background = color;
    }

    private void ColorButton_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Button button = (Button)sender;
      colorComboBox.IsDropDownOpen = false;
      colorBorder.Visibility = Visibility.Visible;
      // Selecting by index raises SelectionChanged, which sets selectedColor and the swatch.
      colorComboBox.SelectedIndex = colorComboBox.Items.IndexOf(button);
      okButton.Focus();
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
    }

    private void ColorComboBox_LostFocus(object sender, RoutedEventArgs e)
    {
      colorComboBox.IsDropDownOpen = false;
      colorBorder.Visibility = Visibility.Visible;
    }

    private void FontSizeComboBox_SelectionChanged(object sender, EventArgs e)
    {
      ComboBox comboBox = (ComboBox)sender;
      string sizeName = comboBox.SelectedValue.ToString();
      // A name that matches no list entry falls back to 14. The sixth entry, which is the list's
      // initial selection, maps to 12.
      double size = 14d;
      if (sizeName == ResourceCipher.ReadEmbeddedString(2648))
      {
        size = 5.25;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2656))
      {
        size = 7.78;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2666))
      {
        size = 7.87;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2674))
      {
        size = 9d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2684))
      {
        size = 10.5;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2692))
      {
        size = 12d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2702))
      {
        size = 13.75;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2710))
      {
        size = 15.75;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2718))
      {
        size = 18d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2728))
      {
        size = 21d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2736))
      {
        size = 24d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2746))
      {
        size = 27.5;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2754))
      {
        size = 36d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2764))
      {
        size = 42d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2772))
      {
        size = 54d;
      }
      else if (sizeName == ResourceCipher.ReadEmbeddedString(2780))
      {
        size = 63d;
      }

      // Each size change rebuilds the font as Regular, so any style chosen earlier is dropped.
      selectedFont = new Font(ResourceCipher.ReadEmbeddedString(26), (float)size, FontStyles.Regular);
    }

    private void UpdateColorFromSelection(object sender, EventArgs e)
    {
      Button button = (Button)((ComboBox)sender).SelectedValue;
      if (button == null)
      {
        return;
      }

      // This reads the button's Background, not its Tag.
      string color = button.Background.ToString();
      selectedColor = System.Drawing.ColorTranslator.FromHtml(color);
    }

    private void FontStyleComboBox_SelectionChanged(object sender, EventArgs e)
    {
      ComboBox comboBox = (ComboBox)sender;
      string styleName = comboBox.SelectedValue.ToString();
      FontStyles style = FontStyles.Regular;
      if (styleName == ResourceCipher.ReadEmbeddedString(3334))
      {
        style = FontStyles.Regular;
      }
      else if (styleName == ResourceCipher.ReadEmbeddedString(3346))
      {
        style = FontStyles.Italic;
      }
      else if (styleName == ResourceCipher.ReadEmbeddedString(3354))
      {
        style = FontStyles.Bold;
      }

      // Keeps the family and size of the current font and swaps only the style.
      selectedFont = new Font(selectedFont.FontFamily, selectedFont.FontSize, style);
    }

    private void OpenColorDropDown()
    {
      // Hides the preview border while the drop-down is open. ColorButton_MouseDown and
      // ColorComboBox_LostFocus make it visible again.
      colorBorder.Visibility = Visibility.Collapsed;
      colorComboBox.Focus();
      colorComboBox.IsDropDownOpen = true;
    }
  }
}
