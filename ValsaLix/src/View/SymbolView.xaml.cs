/*
 * Shows one symbol frame as a rotated, scaled image with a text label, and lets that label be
 * edited in place. Setting SymbolFrame, SymbolHeight or Angle recomputes layout, image size, font
 * size and rotation. Editing swaps the label for a text box and ends on Return, Escape or lost
 * focus. A commit raises TextSet, and the frame text itself is left unchanged. Typed characters
 * can be vetoed through ValidateChar, and ImagePointToView and GetImageScale map image pixels into
 * view units using the same rotation and scale as the drawn image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValsaLix.Model.Document;
using System.Windows.Media;


namespace ValsaLix.View
{
  /// <summary>
  /// Passed to ValidateChar handlers. IsValid starts true, and a handler sets it false to reject
  /// the character.
  /// </summary>
  public class CharValidationEventArgs : EventArgs
  {
    public char Char { get; private set; }

    public bool IsValid { get; set; }

    public CharValidationEventArgs(char character)
    {
      this.Char = character;
      this.IsValid = true;
    }
  }

  public class SetTextEventArgs : EventArgs
  {
    public string Text { get; private set; }

    public bool IsValid { get; set; }

    public SetTextEventArgs(string text)
    {
      this.Text = text;
      this.IsValid = true;
    }
  }

  /// <summary>
  /// Interaction logic for SymbolView.xaml
  /// </summary>
  public partial class SymbolView : UserControl
  {
    /// <summary>
    /// Height in view units that the image is scaled to before frame.ImageScale is applied.
    /// </summary>
    private double symbolHeight = 12;
    private SymbolFrame frame;
    private double angle;
    private bool isEditing;

    public SymbolView()
    {
      InitializeComponent();
      textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);
      textBox.KeyDown += new System.Windows.Input.KeyEventHandler(textBox_KeyDown);
      textBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(textBox_PreviewTextInput);
    }

    public double Angle
    {
      get { return angle; }
      set 
      { 
        angle = value;
        UpdateAngle();
      }
    }

    private void UpdateAngle()
    {
      double fAngle = (frame == null) ? 0 : frame.Angle;
      // Rotation is about the current displayed centre, so it depends on image.Width and
      // image.Height; UpdateSizes calls this again after changing them.
      image.RenderTransform = new RotateTransform(angle + fAngle, image.Width / 2, image.Height / 2);
    }

    public event EventHandler<CharValidationEventArgs> ValidateChar;

    private void textBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      if (ValidateChar != null)
      {
        string text = e.Text;
        // Each character of the composed input is checked separately. One rejected character marks
        // the whole input handled, so none of it is inserted. For example, if digits are rejected,
        // "a1" is dropped entirely.
        for (int i = 0; i < text.Length; ++i)
        {
          char ch = text[i];
          var args = new CharValidationEventArgs(ch);
          ValidateChar(this, args);
          if (!args.IsValid)
            e.Handled = true;
        }
      }
    }

    event EventHandler<SetTextEventArgs> _TextSet;

    /// <summary>
    /// Forwards to a private field so that EndEdit can invoke the handlers directly.
    /// </summary>
    public event EventHandler<SetTextEventArgs> TextSet
    {
      add { _TextSet += value; }
      remove { _TextSet -= value; }
    }

    private void textBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Return commits the edit and Escape cancels it.
      if (e.Key == Key.Return)
        EndEdit(false);
      if (e.Key == Key.Escape)
        EndEdit(true);
    }

    public double SymbolHeight
    {
      get { return symbolHeight; }
      set 
      {
        symbolHeight = value;
        UpdateSizes();
      }
    }

    public SymbolFrame SymbolFrame
    {
      get{ return frame; }
      set
      {
        frame = value;
        // Expects a non-null frame. The image source is replaced only when the bitmap differs.
        if (image.Source != frame.Image.BitmapSource)
          image.Source = frame.Image.BitmapSource;
        label.Content = frame.Text;
        label.Foreground = new System.Windows.Media.SolidColorBrush(frame.TextColor);
        textBox.Foreground = new System.Windows.Media.SolidColorBrush(frame.TextColor);
        SetTextPosition(frame.TextPosition);
        UpdateSizes();
      }
    }

    private void UpdateSizes()
    {
      //based on image height, calculate the imagewidth using current aspect ratio
      if (image.Source != null && frame != null)
      {
        // Width keeps the source aspect ratio. For example, a 50 by 100 source with symbolHeight
        // 25 gives 12.5 by 25, and an ImageScale of 2 makes it 25 by 50.
        double imageWidth = image.Source.Width * (symbolHeight / image.Source.Height);
        image.Width = imageWidth * frame.ImageScale;
        image.Height = symbolHeight * frame.ImageScale;
        UpdateAngle();
        //use unscaled text height
        double textHeight = symbolHeight * frame.TextScale;
        textHeight = Math.Max(1, textHeight);
        if(String.IsNullOrEmpty(frame.Text))
          textHeight = textHeight / 2.0;
        label.FontSize = textHeight;
        textBox.FontSize = textHeight;
      }
    }

    public Point ImagePointToView(Point point)
    {
      // This rotates by the view angle plus frame.Angle, as UpdateAngle draws the image, about the
      // centre of the unscaled source, before scaling to view units.
      RotateTransform rotXf = new RotateTransform(angle + frame.Angle, image.Source.Width / 2, image.Source.Height / 2);

      point = rotXf.Transform(point);

      // Same factor as GetImageScale. For example, a source height of 100, symbolHeight 25 and
      // ImageScale 2 give 0.5, so (10, 20) maps to (5, 10) at zero angle.
      double f = frame.ImageScale * symbolHeight / image.Source.Height;
      point.X = point.X * f;
      point.Y = point.Y * f;
      return point;
    }

    public double GetImageScale()
    {
      return frame.ImageScale * symbolHeight / image.Source.Height;
    }

    public Vector ImageCenter
    {
      get
      {
        // The offset is relative to the image's parent, so the centre is in the parent's
        // coordinates.
        Vector vec = VisualTreeHelper.GetOffset(image);
        return new Vector(vec.X + image.Width / 2, vec.Y + image.Height / 2);
      }
    }

    private static void SetGridCell(UIElement element, int column, int row, int columnSpan, int rowSpan )
    {
      Grid.SetColumn(element, column);
      Grid.SetRow(element, row);
      Grid.SetColumnSpan(element, columnSpan);
      Grid.SetRowSpan(element, rowSpan);
    }

    private void SetTextPosition(SymbolTextPosition position)
    {
      // Center stacks all three elements in one cell. Right puts the image in column 0 and the
      // text in column 1, and Left swaps them. Center sets only HorizontalAlignment, so content
      // alignment stays as an earlier call left it.
      switch (position)
      {
        case SymbolTextPosition.Center:
          SetGridCell(image, 0, 0, 1, 1);
          SetGridCell(label, 0, 0, 1, 1);
          SetGridCell(textBox, 0, 0, 1, 1);
          image.HorizontalAlignment = HorizontalAlignment.Center;
          label.HorizontalAlignment = HorizontalAlignment.Center;
          textBox.HorizontalAlignment = HorizontalAlignment.Center;
          break;
        case SymbolTextPosition.Right:
          SetGridCell(image, 0, 0, 1, 1);
          SetGridCell(label, 1, 0, 1, 1);
          SetGridCell(textBox, 1, 0, 1, 1);
          image.HorizontalAlignment = HorizontalAlignment.Right;
          label.HorizontalAlignment = HorizontalAlignment.Left;
          textBox.HorizontalAlignment = HorizontalAlignment.Left;
          label.HorizontalContentAlignment = HorizontalAlignment.Left;
          textBox.HorizontalContentAlignment = HorizontalAlignment.Left;
          break;
        case SymbolTextPosition.Left:
          SetGridCell(image, 1, 0, 1, 1);
          SetGridCell(label, 0, 0, 1, 1);
          SetGridCell(textBox, 0, 0, 1, 1);
          image.HorizontalAlignment = HorizontalAlignment.Left;
          label.HorizontalAlignment = HorizontalAlignment.Right;
          textBox.HorizontalAlignment = HorizontalAlignment.Right;
          label.HorizontalContentAlignment = HorizontalAlignment.Right;
          textBox.HorizontalContentAlignment = HorizontalAlignment.Right;
          break;
      }
    }

    public void BeginEdit()
    {
      // Does nothing while already editing or when no frame is set. The box starts with the frame
      // text fully selected.
      if (!isEditing && frame != null)
      {
        isEditing = true;
        label.Visibility = Visibility.Hidden;
        textBox.Text = frame.Text;
        textBox.Visibility = Visibility.Visible;
        textBox.Focus();
        textBox.SelectAll();
      }
    }

    public void EndEdit(bool canceled)
    {
      if (isEditing)
      {
        // isEditing is cleared first, so any re-entrant call, such as LostFocus caused by hiding
        // the box, returns at once. Cancelling, or having no subscriber, raises nothing.
        isEditing = false;
        textBox.Visibility = Visibility.Hidden;
        label.Visibility = Visibility.Visible;
        if (!canceled && _TextSet != null)
        {
          var arg = new SetTextEventArgs(textBox.Text);
          _TextSet(this, arg);
        }
      }
    }

    private void textBox_LostFocus(object sender, RoutedEventArgs e)
    {
      // Clicking away commits the edit, the same as pressing Return.
      EndEdit(false);
    }

  }
}
