using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValsaLix.Model.Commands;
using ValsaLix.Model.Document;

namespace ValsaLix.View
{
    /// <summary>
    /// Shows the selected slide: its backdrop at the backdrop's pixel size, with each placed
    /// symbol centred on its position. A palette symbol dragged here is placed where it is
    /// dropped, and a double-clicked symbol gets its caption edited; both go through the command
    /// buffer so they can be undone.
    /// </summary>
    public class MapViewControl : UserControl
    {
        private readonly Canvas canvas = new Canvas();
        private Project project;
        private CommandBuffer commandBuffer;
        private Map map;

        public MapViewControl()
        {
            canvas.Background = Brushes.Transparent;
            canvas.ClipToBounds = true;
            Content = canvas;
            AllowDrop = true;
            DragOver += MapViewControl_DragOver;
            Drop += MapViewControl_Drop;

            App.Current.ProjectChanged += (s, e) => AttachProject();
            App.Current.SelectedSlideChanged += (s, e) => Redraw();
            AttachProject();
        }

        /// <summary>
        /// Starts dragging the symbol; it is placed on the map if the mouse button is released
        /// over it.
        /// </summary>
        public void BeginDrag(Symbol symbol)
        {
            if (map != null)
            {
                DragDrop.DoDragDrop(this, new DataObject(typeof(Symbol), symbol), DragDropEffects.Copy);
            }
        }

        private void AttachProject()
        {
            if (project != null)
            {
                project.Maps.CollectionChanged -= Project_Changed;
                commandBuffer.Changed -= Project_Changed;
            }

            project = App.Current.Project;
            commandBuffer = App.Current.CommandBuffer;
            if (project != null)
            {
                project.Maps.CollectionChanged += Project_Changed;
                commandBuffer.Changed += Project_Changed;
            }

            Redraw();
        }

        private void Project_Changed(object sender, EventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            map = App.Current.GetSelectedMap();
            canvas.Children.Clear();
            if (map == null)
            {
                return;
            }

            if (map.Backdrop != null)
            {
                var backdrop = map.Backdrop.Image;
                canvas.Width = backdrop.PixelWidth;
                canvas.Height = backdrop.PixelHeight;
                canvas.Children.Add(new Image { Source = backdrop, Width = backdrop.PixelWidth, Height = backdrop.PixelHeight });
            }

            foreach (PlacedSymbol placed in map.Symbols)
            {
                canvas.Children.Add(CreateSymbolView(placed));
            }
        }

        private SymbolView CreateSymbolView(PlacedSymbol placed)
        {
            var view = new SymbolView();
            view.SymbolHeight = map.SymbolHeight;
            view.SymbolFrame = placed.GetFrame(0);

            // The position is the centre of the image, whose place inside the view is known once
            // the view is laid out.
            view.SizeChanged += (s, e) =>
            {
                Vector centre = view.ImageCenter;
                Canvas.SetLeft(view, placed.Position.X - centre.X);
                Canvas.SetTop(view, placed.Position.Y - centre.Y);
            };
            view.MouseDoubleClick += (s, e) =>
            {
                view.BeginEdit();
                e.Handled = true;
            };
            view.TextSet += (s, e) =>
                App.Current.CommandBuffer.Apply(new SetSymbolTextCommand(placed, e.Text));
            return view;
        }

        private void MapViewControl_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = map != null && e.Data.GetDataPresent(typeof(Symbol))
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        private void MapViewControl_Drop(object sender, DragEventArgs e)
        {
            var symbol = e.Data.GetData(typeof(Symbol)) as Symbol;
            if (map != null && symbol != null)
            {
                Point position = e.GetPosition(canvas);
                App.Current.CommandBuffer.Apply(new PlaceSymbolCommand(map, new PlacedSymbol(symbol, position)));
                e.Handled = true;
            }
        }
    }
}
