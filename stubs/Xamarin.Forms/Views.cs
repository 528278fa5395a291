// Stand-in for Xamarin.Forms' views and layouts: the members the pages and their XAML use.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public class View
    {
        internal int Row, Column, ColumnSpan = 1;

        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public IList<SwipeGestureRecognizer> GestureRecognizers { get; } = new List<SwipeGestureRecognizer>();
    }

    public class Layout : View
    {
        public Thickness Padding { get; set; }
    }

    public class ScrollView : Layout
    {
        public ScrollOrientation Orientation { get; set; }
        public View Content { get; set; }
    }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }
        public IList<View> Children { get; } = new List<View>();
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Layout
    {
        public IList<View> Children { get; } = new List<View>();
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static int GetRow(View view) => view.Row;
        public static void SetRow(View view, int value) => view.Row = value;
        public static int GetColumn(View view) => view.Column;
        public static void SetColumn(View view, int value) => view.Column = value;
        public static void SetColumnSpan(View view, int value) => view.ColumnSpan = value;
    }

    public class Label : View
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public bool IsTextPredictionEnabled { get; set; }
        public int SelectionLength { get; set; }
        public bool IsFocused { get; set; }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Switch : View
    {
        bool isToggled;
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => isToggled;
            set
            {
                if (isToggled == value) return;
                isToggled = value;
                Toggled?.Invoke(this, new ToggledEventArgs());
            }
        }
    }

    public class Slider : View
    {
        double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public double Value
        {
            get => value;
            set
            {
                double old = this.value;
                this.value = Math.Min(Math.Max(value, Minimum), Maximum);
                if (old != this.value)
                    ValueChanged?.Invoke(this, new ValueChangedEventArgs());
            }
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    public class SwipeGestureRecognizer
    {
        public SwipeDirection Direction { get; set; }
        public event EventHandler<SwipedEventArgs> Swiped;
        public void SendSwiped(View sender, SwipeDirection direction) => Swiped?.Invoke(sender, new SwipedEventArgs());
    }

    public class ToggledEventArgs : EventArgs { }
    public class ValueChangedEventArgs : EventArgs { }
    public class SwipedEventArgs : EventArgs { }
}
