/*
 * A sidebar list item that carries a page address and an icon string as dependency properties, so
 * both can be set in markup and bound; MainWindow navigates to NavigationLink when the item is
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalraNo
{
    internal class NavigationButton : ListBoxItem
    {
        public static readonly DependencyProperty NavigationLinkProperty =
        DependencyProperty.Register(
        "NavigationLink", typeof(Uri),
        typeof(NavigationButton), new PropertyMetadata(null));

        public Uri NavigationLink
        {
            get { return (Uri)GetValue(NavigationLinkProperty); }
            set { SetValue(NavigationLinkProperty, value); }
        }
        public static readonly DependencyProperty NavigationIconProperty =
           DependencyProperty.Register(
           "NavigationIcon", typeof(string),
           typeof(NavigationButton), new PropertyMetadata(null));

        public string NavigationIcon
        {
            get { return (string)GetValue(NavigationIconProperty); }
            set { SetValue(NavigationIconProperty, value); }
        }
        static NavigationButton()
        {
            // With this override, WPF looks for a style keyed by the NavigationButton type rather
            // than using the ListBoxItem look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationButton), new FrameworkPropertyMetadata(typeof(NavigationButton)));
        }
    }
}
