/*
 * Decodes a GIF once into fully composited frames and plays them by animating the Image's Source
 * with discrete key frames that loop forever. Setting the ImageSource dependency property to a
 * BitmapImage passes its URI to the decoding setter. IsRunning starts or stops the animation and
 * works whether it is set before or after the source. FrameInfo reads each frame's delay, disposal
 * and placement from the GIF metadata, and MakeFrame draws every frame onto a canvas the size of
 * the whole image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace cer_dialog.views
{
    /// <summary>
    /// Plays an animated GIF by animating Source through key frames. Each frame is composited onto
    /// the previous one, after that frame's disposal, beforehand.
    /// </summary>
    public class Ring : Image
    {
        /// <summary>
        /// Only a BitmapImage value is acted on, and only its UriSource is used, so the GIF is
        /// decoded again from that URI.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(BitmapImage), typeof(Ring), new PropertyMetadata(null, OnImageSourceChanged));

        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(Ring), new PropertyMetadata(false, OnIsRunningChanged));

        /// <summary>
        /// Set once by the ImageSource setter. While it is non-null, later sources are ignored.
        /// </summary>
        private GifBitmapDecoder m_gifDecoder;
        private ObjectAnimationUsingKeyFrames m_animation;

        public void StartAnimation()
        {
            // Before any source is set the animation is null, and BeginAnimation with null just
            // clears any animation on Source.
            BeginAnimation( Image.SourceProperty, m_animation );
        }

        public void StopAnimation()
        {
            // Removing the animation makes Source show its base value again, which is the first
            // frame set by the ImageSource setter.
            BeginAnimation( Image.SourceProperty, null );
        }

        public Uri ImageSource
        {
            set
            {
                if (m_gifDecoder != null)
                {
                    return;
                }
                // The BitmapImage is used only for the canvas size and DPI that MakeFrame renders
                // at.
                var image = new BitmapImage(value);
                m_gifDecoder = new GifBitmapDecoder(value, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                m_animation = new ObjectAnimationUsingKeyFrames();
                TimeSpan cumulativeTime = TimeSpan.Zero;
                BitmapSource previousFrame = null;
                FrameInfo previousFrameInfo = null;

                foreach (BitmapFrame rawFrame in m_gifDecoder.Frames)
                {
                    FrameInfo frameInfo = FrameInfo.Get(rawFrame);
                    BitmapSource finalFrame = MakeFrame(image, rawFrame, frameInfo, previousFrame, previousFrameInfo);

                    // Each key frame starts at the sum of the earlier delays. For example, delays
                    // of 50, 50 and 100 ms give key times 0, 50 and 100 ms and a 200 ms duration.
                    DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame(finalFrame, cumulativeTime);

                    m_animation.KeyFrames.Add(keyFrame);
                    cumulativeTime += frameInfo.Delay;
                    // A frame disposed by RestorePrevious leaves the canvas as it was before it,
                    // so the next frame is drawn over the earlier composite.
                    if (frameInfo.Method != FrameInfo.DisposalMethod.RestorePrevious)
                    {
                        previousFrame = finalFrame;
                        previousFrameInfo = frameInfo;
                    }
                }
                m_animation.Duration = cumulativeTime;
                m_animation.RepeatBehavior = RepeatBehavior.Forever;

                // Showing the first frame as the base value gives a still image while the
                // animation is stopped.
                Source = (ImageSource)m_animation.KeyFrames[0].Value;
                // IsRunning may have been set before the source, when there was nothing to start.
                if ((bool)GetValue(IsRunningProperty))
                {
                    StartAnimation();
                }
            }
        }

        public bool IsRunning
        {
            set 
            {
                if (value)
                    StartAnimation();
                else
                    StopAnimation();
            }
        }

        private static void OnImageSourceChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            Ring customImage = obj as Ring;
            if (customImage == null || !(args.NewValue is BitmapImage bitmapImage))
            {
                return;
            }
            customImage.ImageSource = bitmapImage.UriSource;
        }
        private static void OnIsRunningChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            Ring customImage = obj as Ring;
            if (customImage == null || !(args.NewValue is bool isRunning ))
            {
                return;
            }
            customImage.IsRunning = isRunning;
        }

        /// <summary>
        /// Returns a new bitmap the size of the whole GIF, holding the given frame drawn over the
        /// earlier composite. With no previous frame, the raw frame is drawn alone on a transparent
        /// canvas.
        /// </summary>
        private static BitmapSource MakeFrame( BitmapSource fullImage, BitmapSource rawFrame, FrameInfo frameInfo, BitmapSource previousFrame, FrameInfo previousFrameInfo )
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (null != previousFrame)
                {
                    // The previous composite is stretched over the full canvas before the new
                    // frame is drawn. RestoreBackground clears the previous frame's area to
                    // transparent.
                    var rect = new Rect( 0, 0, fullImage.PixelWidth, fullImage.PixelHeight );
                    Geometry clip = new RectangleGeometry( rect );
                    if (previousFrameInfo.Method == FrameInfo.DisposalMethod.RestoreBackground)
                    {
                        clip = new CombinedGeometry( GeometryCombineMode.Exclude, clip, new RectangleGeometry( previousFrameInfo.Rect ) );
                    }
                    dc.PushClip( clip );
                    dc.DrawImage( previousFrame, rect );
                    dc.Pop();
                }
                // The raw frame is drawn at its own offset and size, so a partial frame covers
                // only its region.
                dc.DrawImage( rawFrame, frameInfo.Rect );
            }
            // Rendered at the full image's pixel size and DPI in premultiplied BGRA, which keeps
            // transparency.
            var target = new RenderTargetBitmap(fullImage.PixelWidth, fullImage.PixelHeight, fullImage.DpiX, fullImage.DpiY, PixelFormats.Pbgra32);
            target.Render( visual );
            return target;
        }

        /// <summary>
        /// Holds per-frame timing, disposal and placement, with defaults used for anything the
        /// metadata lacks.
        /// </summary>
        class FrameInfo
        {
            /// <summary>
            /// Metadata query paths into the GIF graphic control extension and image descriptor.
            /// </summary>
            private const string QueryGifDelay = "/grctlext/Delay";
            private const string QueryGifDispose = "/grctlext/Disposal";
            private const string QueryGifWidth = "/imgdesc/Width";
            private const string QueryGifHeight = "/imgdesc/Height";
            private const string QueryGifLeft = "/imgdesc/Left";
            private const string QueryGifTop = "/imgdesc/Top";

            public TimeSpan Delay { get; set; }
            public DisposalMethod Method { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public double Left { get; set; }
            public double Top { get; set; }

            public Rect Rect
            {
                get { return new Rect( Left, Top, Width, Height ); }
            }

            public static FrameInfo Get(BitmapFrame frame)
            {
                // Defaults are a 100 ms delay, Replace disposal, and the frame's own pixel size at
                // the origin.
                var meta = new FrameInfo
                {
                    Delay = TimeSpan.FromMilliseconds( 100 ),
                    Method = DisposalMethod.Replace,
                    Width = frame.PixelWidth,
                    Height = frame.PixelHeight,
                    Left = 0,
                    Top = 0
                };
                try
                {
                    var metadata = frame.Metadata as BitmapMetadata;
                    if (null != metadata)
                    {
                        ushort? queryDelay = GetQueryOrNull<ushort>( metadata, QueryGifDelay );
                        if (queryDelay != null)
                        {
                            // GIF delays are in hundredths of a second, so a stored 5 becomes 50
                            // ms and a stored 0 gives a zero-length frame.
                            meta.Delay = TimeSpan.FromMilliseconds( 10 * queryDelay.Value );
                        }
                        byte? queryDisposal = GetQueryOrNull<byte>( metadata, QueryGifDispose );
                        if (queryDisposal != null)
                        {
                            // The byte is cast directly. Values above 3 have no name and are
                            // treated like Replace or Combine, since only RestoreBackground and
                            // RestorePrevious change the compositing.
                            meta.Method = (DisposalMethod)queryDisposal.Value;
                        }
                        ushort? queryWidth = GetQueryOrNull<ushort>( metadata, QueryGifWidth );
                        if (queryWidth != null)
                        {
                            meta.Width = queryWidth.Value;
                        }
                        ushort? queryHeight = GetQueryOrNull<ushort>( metadata, QueryGifHeight );
                        if (queryHeight != null)
                        {
                            meta.Height = queryHeight.Value;
                        }
                        ushort? queryLeft = GetQueryOrNull<ushort>( metadata, QueryGifLeft );
                        if (queryLeft != null)
                        {
                            meta.Left = queryLeft.Value;
                        }
                        ushort? queryTop = GetQueryOrNull<ushort>( metadata, QueryGifTop );
                        if (queryTop != null)
                        {
                            meta.Top = queryTop.Value;
                        }
                    }
                }
                catch (NotSupportedException) { }
                // When metadata reading is not supported, whatever was read before the exception
                // is kept and the rest stays at the defaults.
                return meta;
            }

            public enum DisposalMethod
            {
                Replace = 0,
                Combine = 1,
                RestoreBackground = 2,
                RestorePrevious = 3
            }
        }

        /// <summary>
        /// Returns null when the query is absent or has no value; otherwise the boxed result is
        /// unboxed to T.
        /// </summary>
        static T? GetQueryOrNull<T>(BitmapMetadata metadata, string query) where T : struct
        {
            if (metadata.ContainsQuery( query ))
            {
                var value = metadata.GetQuery( query );
                if (value != null)
                    return (T)value;
            }
            return null;
        }
    }
}
