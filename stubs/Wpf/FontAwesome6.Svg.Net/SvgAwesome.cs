// Stand-in for FontAwesome6.Svg.Net's SvgAwesome: draws the named icon and spins it on request.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.com/icons/svg", "FontAwesome6.Svg")]

namespace FontAwesome6.Svg
{
    public enum FontAwesomeIcon
    {
        None,
        Solid_Spinner,
    }

    public class SvgAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(SvgAwesome),
            new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register("Spin", typeof(bool), typeof(SvgAwesome),
            new PropertyMetadata(false, (d, e) => ((SvgAwesome)d).update_spin()));

        private readonly RotateTransform m_rotation = new();

        public SvgAwesome()
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = m_rotation;
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        private void update_spin()
        {
            // One turn a second for as long as Spin is set; clearing it stops the turn where it is.
            if (Spin)
                m_rotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            else
                m_rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // This stub draws only the spinner, as eight fading dots, and draws nothing for any
            // other icon, unlike the library, which draws each icon from its Font Awesome path
            // data.
            if (Icon != FontAwesomeIcon.Solid_Spinner)
                return;

            // Eight dots on a circle, fading round it.
            double size = Math.Min(ActualWidth, ActualHeight);
            double dot = size / 8;
            Point center = new(ActualWidth / 2, ActualHeight / 2);
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                Point p = new(center.X + Math.Cos(angle) * (size / 2 - dot), center.Y + Math.Sin(angle) * (size / 2 - dot));
                dc.PushOpacity(1.0 - i / 10.0);
                dc.DrawEllipse(SystemColors.ControlTextBrush, null, p, dot, dot);
                dc.Pop();
            }
        }
    }
}
