/*
 * Runs a repeating marquee on a Label inside a Canvas by animating Canvas.Left: a one-second hold
 * at 0, a linear slide to the right edge, then another one-second hold. The running Storyboard is
 * stored on the label through a private attached property, so each call first stops the previous
 * one. Passing false stops the animation and returns the label to its laid-out position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    public static class UIEffect
    {
        /// <summary>
        /// One storyboard per label; null means no marquee is running.
        /// </summary>
        private static readonly DependencyProperty MarqueeStoryboardProperty =
            DependencyProperty.RegisterAttached("MarqueeStoryboard", typeof(Storyboard), typeof(UIEffect), new PropertyMetadata(null));

        private static Storyboard GetMarqueeStoryboard(DependencyObject obj)
        {
            return (Storyboard)obj.GetValue(MarqueeStoryboardProperty);
        }

        private static void SetMarqueeStoryboard(DependencyObject obj, Storyboard value)
        {
            obj.SetValue(MarqueeStoryboardProperty, value);
        }
        public static void MarqueeAnimation(bool isEnable, Label label)
        {
            if (label == null) return;
            // 1. 停止舊動畫
            var oldStoryboard = GetMarqueeStoryboard(label);
            if (oldStoryboard != null)
            {
                // Exceptions from removing the old storyboard are swallowed, so the stored
                // reference is always cleared.
                try { oldStoryboard.Remove(label); } catch { }
                SetMarqueeStoryboard(label, null);
            }
            // 2. 關閉邏輯：還原座標到原生佈局
            if (!isEnable)
            {
                // Setting a null animation drops any Left animation and restores the property's
                // base value.
                label.BeginAnimation(Canvas.LeftProperty, null);
                // 若之後手動改了 Canvas.Left，務必再把動畫跑清掉避免覆蓋
                return;
            }

            // 3. 僅處理 Canvas 內的子元件
            Canvas canvas = label.Parent as Canvas;
            // A label whose parent is not a Canvas gets no animation; any old one was already
            // removed above.
            if (canvas == null) return;

            // 取寬度（可能未 ActualMeasure，就先 UpdateLayout）
            if (double.IsNaN(label.ActualWidth) || label.ActualWidth <= 0)
                label.UpdateLayout();
            // A minimum of 1 keeps the width positive even if layout still reports zero.
            double labelW = Math.Max(1, label.ActualWidth);

            // An explicit canvas width wins; otherwise the measured width is used.
            double canvasW = (double.IsNaN(canvas.Width) || canvas.Width <= 0) ? canvas.ActualWidth : canvas.Width;
            if (canvasW <= 0)
            {
                canvas.UpdateLayout();
                canvasW = Math.Max(1, canvas.ActualWidth);
            }

            double from = 0;
            // Negative when the label is wider than the canvas, so it slides left to reveal its
            // end. Example: canvas 200, label 350 gives -150.
            double to = canvasW - labelW;

            // 4. 關鍵幀動畫：先停在 X=0 一秒，再均速移到右界
            var anim = new DoubleAnimationUsingKeyFrames
            {
                RepeatBehavior = RepeatBehavior.Forever,
                FillBehavior = FillBehavior.Stop
            };

            // 0 ~ 1s：停在左邊
            anim.KeyFrames.Add(new DiscreteDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0))));

            // 1s ~ (1+S)：均速接近右界（真線性，用 LinearDoubleKeyFrame）
            double S = Math.Max(1.0, Math.Abs(to) / 100.0);
            // The slide lasts |to|/100 seconds, with a minimum of 1, so it moves at about 100
            // pixels per second. For -150 it takes 1.5 s, and a full cycle lasts 3.5 s.
            anim.KeyFrames.Add(new LinearDoubleKeyFrame(to, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0 + S))));

            // (1+S) ~ (2+S)：停在右邊
            anim.KeyFrames.Add(new DiscreteDoubleKeyFrame(to, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.0 + S))));

            Storyboard.SetTarget(anim, label);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(Canvas.Left)"));

            // With FillBehavior.Stop, Canvas.Left returns to its base value once the storyboard is
            // removed.
            var sb = new Storyboard { FillBehavior = FillBehavior.Stop };
            sb.Children.Add(anim);

            // 先清掉舊的 Left 動畫
            label.BeginAnimation(Canvas.LeftProperty, null);

            // 5. 開始並保存新的 storyboard
            sb.Begin(label, isControllable: true);
            SetMarqueeStoryboard(label, sb);
        }
    }
}
