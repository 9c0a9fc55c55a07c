/*
 * Builds the sidebar panels for symbols, map script, slide background and project settings, each
 * as a new control wired to App.Current through lambdas. Edits to the selected map go through
 * App.Current.CommandBuffer as commands. Symbol scale and script edits are grouped by a Peek, then
 * BeginBlock or AppendBlock, then Apply, then EndBlock sequence. Project-wide settings are written
 * straight to App.Current.Project and announced through the mediator by message name. Every
 * control is filled from current values before its change handlers are attached, so filling it
 * neither writes back nor notifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ValsaLix.Model;
using System.Windows.Input;
using ValsaLix.MVVMLib;
using System.Windows.Media;
using ValsaLix.ViewModel;
using System.Windows;
using ValsaLix.Model.Document;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using ValsaLix.PDFImport;
using ValsaLix.Model.Commands;


namespace ValsaLix.View
{
  static class SidebarFunctions
  {
    /// <summary>
    /// Returns the symbol palette panel. selectedSymbolCategory is looked up in
    /// SymbolLibrary.Categories, and the first child of tabContent is where drags are sent.
    /// </summary>
    public static SidebarSymbols SetupSidebarSymbols(string selectedSymbolCategory, Grid tabContent)
    {
      SidebarSymbols symbolsPanel = new SidebarSymbols();

      // With no selected map the slider starts at 1, and its handler ignores changes until a map
      // is selected.
      symbolsPanel.symbolScale.Value = App.Current.GetSelectedMap() == null ? 1 : App.Current.GetSelectedMap().SymbolScale;
      symbolsPanel.symbolScale.ValueChanged += (s, e) =>
        {
          if (App.Current.GetSelectedMap() == null) return;
          var cbuf = App.Current.CommandBuffer;
          // When a SetSymbolScaleCommand is already on top of the buffer, such as from the
          // previous tick of a slider drag, AppendBlock joins this change to that block instead of
          // opening a new one with BeginBlock. Either way, Apply must come between the opening
          // call and EndBlock.
          if (cbuf.Peek() is SetSymbolScaleCommand)
            cbuf.AppendBlock();
          else
            cbuf.BeginBlock();
          App.Current.CommandBuffer.Apply(new SetSymbolScaleCommand(App.Current.GetSelectedMap(), symbolsPanel.symbolScale.Value));
          cbuf.EndBlock();
        };


      //Change catories on the dropdow click
      var categories = App.Current.SymbolLibrary.Categories.Select(x => x.Key).ToList();
      categories.ForEach(x => symbolsPanel.categoriesCombo.Items.Add(x));
      
      // The selection is set before SelectionChanged is hooked up, so the palette is filled by the
      // explicit refresh below rather than by the event.
      symbolsPanel.categoriesCombo.SelectedItem = selectedSymbolCategory;
      RefreshSymbolCategory(selectedSymbolCategory, symbolsPanel);

      symbolsPanel.categoriesCombo.SelectionChanged += (s,e) =>
        {
          selectedSymbolCategory = (string)symbolsPanel.categoriesCombo.SelectedItem;
          RefreshSymbolCategory(selectedSymbolCategory, symbolsPanel);
        };

      //Behavior of dragging
      symbolsPanel.symbolPalette.PreviewMouseDown += (s, e) =>
        {
          // PreviewMouseDown reports whatever element inside the list was hit, so the ListViewItem
          // is found by walking up the visual tree. A click outside any item gives null and starts
          // no drag.
          var listViewItem = KVisualTreeHelper.FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);

          if (listViewItem != null)
          {
            PaletteSymbolControl control = (PaletteSymbolControl)symbolsPanel.symbolPalette.ItemContainerGenerator.ItemFromContainer(listViewItem);

            // CreatePaletteSymbolControl stored the symbol in the viewbox Tag.
            Model.Document.Symbol itemSymbol = (Model.Document.Symbol)control.viewbox.Tag;

            // Expects the first child of tabContent to be the MapEditorTab; the drag is started on
            // its map view.
            MapEditorTab docview = (MapEditorTab)tabContent.Children[0];

            MapViewControl mapView = docview.editMapView.mapview2;
            mapView.BeginDrag(itemSymbol);
          }
        };

      return symbolsPanel;
    }

    public static SidebarScript SetupSidebarScript()
    {
      SidebarScript scriptEditor = new SidebarScript();
      // If no map is selected at creation, the box stays empty and no handler is attached, so
      // typing is not recorded.
      if (App.Current.GetSelectedMap() != null)
      {
        scriptEditor.scriptBox.Text = App.Current.GetSelectedMap().Script;

        scriptEditor.scriptBox.TextChanged += (s, e) =>
          {
            var cbuf = App.Current.CommandBuffer;
            string newText = scriptEditor.scriptBox.Text;
            // Script edits are grouped into command blocks by word. A new block starts on a
            // deletion, on empty previous text, or when the previous text ends in whitespace;
            // otherwise the keystroke is appended. For example, "ab" to "abc" appends, "ab " to
            // "ab c" begins a block, and "abc" to "ab" begins one. The Length == 0 test also keeps
            // orig[orig.Length - 1] in range.
            if (cbuf.Peek() is SetScriptTextCommand)
            {
              string orig = ((SetScriptTextCommand)cbuf.Peek()).NewText;
              bool deleting = orig.Length > newText.Length;
              bool startsNewBlock = deleting || orig.Length == 0 || Char.IsWhiteSpace(orig[orig.Length - 1]);
              if (startsNewBlock)
                cbuf.BeginBlock();
              else
                cbuf.AppendBlock();
            }
            else
            {
              // Any other command on top of the buffer starts a fresh block.
              cbuf.BeginBlock();
            }
            App.Current.CommandBuffer.Apply(new SetScriptTextCommand(App.Current.GetSelectedMap(), newText));
            cbuf.EndBlock();
          };
      }

      return scriptEditor;
    }

    public static SidebarBackgroundPicker SetupSidebarBackgroundPicker()
    {
      var picker = new SidebarBackgroundPicker();

      picker.pickColor.Click += (s, e) =>
      {
        // A picked colour becomes a 32 by 24 plain bitmap backdrop named by the colour's string
        // form. Unlike DoImport, this applies it to the selected map without adding it to
        // Project.UserBackdrops.
        var dialog = new System.Windows.Forms.ColorDialog();
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          System.Drawing.Color color = dialog.Color;
          var src = DrawingUtil.ToBitmapSource(DrawingUtil.CreatePlainImage(32, 24, color));
          var bd = new MapBackdrop(src, new System.Windows.Rect(0, 0, 32, 24), color.ToString(), false);
          App.Current.CommandBuffer.Apply(new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), bd));
        }
      };

      // The file import and library import share DoImport and differ only in the dialog they pass.
      picker.importImageButton.Click += (s, e) =>
      {
        DoImport(BackgroundImporter.importDialog);
      };

      picker.importLibraryImage.Click += (s, e) =>
        DoImport(BackgroundImporter.GetLibraryDialog());

      picker.importFromPDF.Click += (s, e) =>
        PDFRendering.ImportPDF();

      return picker;
    }


    /// <summary>
    /// Each setting loads the current project value, then attaches handlers that write the new
    /// value to App.Current.Project and send a NewsTickerChanged, TimestampChanged or
    /// WatermarkChanged message to the mediator.
    /// </summary>
    public static SidebarProjectSettings SetupSidebarProjectSettings()
    {
      var settings = new SidebarProjectSettings();

      settings.newsTickerCheckBox.IsChecked = App.Current.Project.ShowNewsTicker;
      settings.newsTickerCheckBox.Checked += (s, e) =>
      {
        App.Current.Project.ShowNewsTicker = true;
        App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
      };
      settings.newsTickerCheckBox.Unchecked += (s, e) =>
      {
        App.Current.Project.ShowNewsTicker = false;
        App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
      };
      settings.newsTickerText.Text = App.Current.Project.NewsTickerText;
      // Text handlers write and notify on every change, which means one message per keystroke.
      settings.newsTickerText.TextChanged += (s, e) =>
      {
        App.Current.Project.NewsTickerText = settings.newsTickerText.Text;
        App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
      };

      settings.timestampCheckbox.IsChecked = App.Current.Project.ShowTimestamp;
      settings.timestampCheckbox.Checked += (s, e) =>
      {
        App.Current.Project.ShowTimestamp = true;
        App.Current.mediator.NotifyColleagues("TimestampChanged", null);
      };
      settings.timestampCheckbox.Unchecked += (s, e) =>
      {
        App.Current.Project.ShowTimestamp = false;
        App.Current.mediator.NotifyColleagues("TimestampChanged", null);
      };
      settings.timestampText.Text = App.Current.Project.Timestamp;
      settings.timestampText.TextChanged += (s, e) =>
      {
        App.Current.Project.Timestamp = settings.timestampText.Text;
        App.Current.mediator.NotifyColleagues("TimestampChanged", null);
      };

      settings.watermarkCheckBox.IsChecked = App.Current.Project.ShowWatermark;
      settings.watermarkCheckBox.Checked += (s, e) =>
      {
        App.Current.Project.ShowWatermark = true;
        App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
      };
      settings.watermarkCheckBox.Unchecked += (s, e) =>
      {
        App.Current.Project.ShowWatermark = false;
        App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
      };
      settings.watermarkImage.Source = App.Current.Project.WatermarkImage;
      settings.chooseWatermarkImage.Click += (s, e) =>
      {
        ChooseWaterMark(settings);
      };

      // Radio state is loaded before the Checked handlers are attached, so loading does not write
      // back.
      RefreshWatermarkLocation(App.Current.Project.WatermarkLocation, settings);

      // Stores the location, then re-syncs all four buttons. The re-sync only unchecks the other
      // buttons and sets true on the one already checked, so it raises no further Checked events
      // and cannot recurse.
      Action<WatermarkLocation> setWatermarkLocation = location =>
      {
        App.Current.Project.WatermarkLocation = location;
        RefreshWatermarkLocation(location, settings);
        App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
      };

      settings.watermarkTL.Checked += (s,e) => setWatermarkLocation(WatermarkLocation.TopLeft);
      settings.watermarkTR.Checked += (s, e) => setWatermarkLocation(WatermarkLocation.TopRight);
      settings.watermarkBL.Checked += (s, e) => setWatermarkLocation(WatermarkLocation.BottomLeft);
      settings.watermarkBR.Checked += (s, e) => setWatermarkLocation(WatermarkLocation.BottomRight);

      // A scale other than these two leaves both buttons unchecked.
      switch (App.Current.Project.TemperatureScale)
      {
        case TemperatureScale.Celsius: settings.celsiusButton.IsChecked = true; break;
        case TemperatureScale.Fahrenheit: settings.fahrenheitButton.IsChecked = true; break;
      }
      // Temperature changes are stored without any mediator message.
      settings.celsiusButton.Checked += (s, e) =>
      {
        App.Current.Project.TemperatureScale = TemperatureScale.Celsius;
      };
      settings.fahrenheitButton.Checked += (s, e) =>
      {
        App.Current.Project.TemperatureScale = TemperatureScale.Fahrenheit;
      };
      return settings;
    }

    /// <summary>
    /// ImportBackground receives the dialog and the project aspect ratio. A null result adds and
    /// applies nothing. Otherwise the backdrop is kept in Project.UserBackdrops and then applied to
    /// the selected map as a command.
    /// </summary>
    private static void DoImport(OpenFileDialog ofd)
    {
      var bg = BackgroundImporter.ImportBackground(ofd, App.Current.GetProjectAspectRatio());
      if (bg != null)
      {
        App.Current.Project.UserBackdrops.Add(bg);
        App.Current.CommandBuffer.Apply(new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), bg));
      }
    }

    /// <summary>
    /// Acts only if the dialog returns true. Only the first decoded frame is used, and the project,
    /// the preview image and mediator listeners are updated in that order.
    /// </summary>
    private static void ChooseWaterMark(SidebarProjectSettings settings)
    {
      OpenFileDialog dialog = ImagePickerHelper.BuildPicker();
      if (dialog.ShowDialog() == true)
      {
        string filePath = dialog.FileName;
        BitmapDecoder decoder = BitmapDecoder.Create(new Uri(filePath), BitmapCreateOptions.None, BitmapCacheOption.Default);
        var bs = decoder.Frames[0];
        App.Current.Project.WatermarkImage = bs;
        settings.watermarkImage.Source = bs;
        App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
      }
    }

    /// <summary>
    /// For the four known locations, exactly one button ends up checked.
    /// </summary>
    private static void RefreshWatermarkLocation(WatermarkLocation location, SidebarProjectSettings settings)
    {

      settings.watermarkTL.IsChecked = location == WatermarkLocation.TopLeft;
      settings.watermarkTR.IsChecked = location == WatermarkLocation.TopRight;
      settings.watermarkBL.IsChecked = location == WatermarkLocation.BottomLeft;
      settings.watermarkBR.IsChecked = location == WatermarkLocation.BottomRight;
    }

    /// <summary>
    /// Rebuilds the palette from scratch; clearing first keeps repeated category switches from
    /// piling up symbols.
    /// </summary>
    private static void RefreshSymbolCategory(string category, SidebarSymbols symbolsPanel)
    {

      //Get list of symbols associated to the category selectected
      List<Model.Document.Symbol> symbols = App.Current.SymbolLibrary.Categories[category].Symbols.ToList();
      symbolsPanel.symbolPalette.Items.Clear();
      symbols.ForEach(x =>
      {
        var element = CreatePaletteSymbolControl(x);
        symbolsPanel.symbolPalette.Items.Add(element);
      });
    }

    /// <summary>
    /// Builds one palette entry: a SymbolView 25 units tall inside the control's viewbox, with NaN
    /// width and height so WPF sizes both automatically. The symbol's description becomes the
    /// tooltip, and the symbol itself goes in Tag for the drag handler.
    /// </summary>
    private static PaletteSymbolControl CreatePaletteSymbolControl(Model.Document.Symbol symbol)
    {
      var control = new PaletteSymbolControl();

      var toolTip = new ToolTip();
      var symbolView = new SymbolView();
      symbolView.Width = double.NaN;
      symbolView.Height = double.NaN;
      symbolView.SymbolHeight = 25.0;
      control.viewbox.Width = double.NaN;
      control.viewbox.Height = double.NaN;

      control.viewbox.Child = symbolView;
      control.viewbox.ToolTip = toolTip;
      // SymbolHeight is set first because the SymbolFrame setter recalculates sizes from it.
      symbolView.SymbolFrame = symbol.GetPaletteFrame();
      control.viewbox.Tag = symbol;
      toolTip.Content = symbol.Description;
      return control;
    }

  }
}
