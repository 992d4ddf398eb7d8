/*
 * Shows one image in a non-scrollable bottom sheet and supports two-finger zoom between fixed
 * scale limits. OnCreateView adds the image_modal layout to the base content area. Each OnResume
 * loads the image bytes on a background task, either from a local file path or through App.Files,
 * decodes them, and on the UI thread fits the bitmap into the ImageView with a matrix. The touch
 * handler scales that matrix around the pinch midpoint, and Center realigns it against the content
 * layout's size. If no bytes arrive, the modal closes itself.
 */
using Android.Views;
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using CALMENO.DroidApp.v2.Modals.Base;
using Android.Widget;
using CALMENO.DroidApp.v2.Static;
using Button = AndroidX.AppCompat.Widget.AppCompatButton;
using Image = Android.Graphics.Drawables.Drawable;
using Console = System.Console;
using Exception = System.Exception;
using Math = System.Math;
using CALMENO.DroidApp.v2.Classes;
using Path = System.IO.Path;

namespace CALMENO.DroidApp.v2.Modals
{
    public class ImageModal : BaseModal
    {
        /// <summary>
        /// Zoom is kept strictly between 1 and 2 times the fitted size, and a change must exceed
        /// 0.01 before it is applied.
        /// </summary>
        private const float minScaleR = 1f;
        private const float maxScaleR = 2f;
        private const float scalestep = 0.01f;

        ZoomMode mode;

        private View contentLayout;
        /// <summary>
        /// True means imageUrl is a local file path that is read directly; false means the image is
        /// fetched through App.Files.
        /// </summary>
        bool local;
        string imageUrl;
        Bitmap image;
        ImageView imageBlock;

        Matrix initialMatrix;
        /// <summary>
        /// currMatrix is the transform shown on the ImageView; savedMatrix is the baseline that
        /// each Move starts from.
        /// </summary>
        Matrix currMatrix, savedMatrix;
        PointF start, mid;
        /// <summary>
        /// oldDist is the finger distance at the last applied step and is 0 when no pinch is
        /// active; currScale is the zoom relative to the fitted image.
        /// </summary>
        float oldDist;
        float currScale;

        /// <summary>
        /// Passes scrollable false and showLine true to the base, so the image goes into the
        /// LinearLayout container.
        /// </summary>
        public ImageModal(string title, string imageUrl, bool local) : base("ImageModal", title, false, true)
        {
            this.local = local;
            this.imageUrl = imageUrl;
            start = new PointF(0, 0);
            mid = new PointF(0, 0);
            savedMatrix = new Matrix();
            currMatrix = new Matrix();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            // Uses the base Inflater and Container, which the base OnCreateView call above has
            // just set.
            contentLayout = Inflater.Inflate(Resource.Layout.image_modal, Container, false);
            imageBlock = contentLayout.FindViewById<ImageView>(Resource.Id.image_view);

            this.AddContentView(contentLayout);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Loading runs off the UI thread; only the view updates are posted back through
            // RunOnUiThread.
            Task.Run(async () =>
            {
                byte[] imageBytes = null;
                if(local)
                {
                    // The whole file is read with a single ReadAsync call into a buffer the size
                    // of the file.
                    using (FileStream stream = File.Open(imageUrl, FileMode.Open))
                    {
                        imageBytes = new byte[stream.Length];
                        await stream.ReadAsync(imageBytes, 0, (int)stream.Length);
                    }
                }
                else
                {
                    imageBytes = await App.Files.GetImageFileBytes(imageUrl,false,true,false);
                }
                

                // Null or empty bytes close the modal instead of showing anything.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    try
                    {
                        // DecodeByteArray returns null for data it cannot decode, and that case is
                        // logged as a warning; exceptions are logged and leave image null.
                        image = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        if (image != null)
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                    imageBlock.SetScaleType(ImageView.ScaleType.Matrix);
                                    imageBlock.SetImageBitmap(image);
                                        
                                    
                                    // SetRectToRect with Center fits the whole bitmap inside the
                                    // view and centers it: a 1000x500 bitmap in an 800x800 view is
                                    // scaled by 0.8 to 800x400 and shifted down by 200 px. This
                                    // fitted state is stored as initialMatrix and counts as scale
                                    // 1.
                                    currMatrix = new Matrix();
                                    RectF src = new RectF(0, 0, image.Width, image.Height);
                                    RectF dst = new RectF(0, 0, imageBlock.Width, imageBlock.Height);
                                    currMatrix.SetRectToRect(src, dst, Matrix.ScaleToFit.Center);
                                    imageBlock.ImageMatrix = currMatrix;
                                    initialMatrix = currMatrix;
                                    currScale = 1;

                                    contentLayout.SetBackgroundColor(Color.LightGray);
                            });
                        }
                        else
                        {
                            App.Log.LogWarning(Tag + ": Null image not set");
                        }

                    }
                    catch (Exception x)
                    {
                        image = null;
                        App.Log.LogError(Tag + ": Error setting image with message " + x.Message + " trace " + x.StackTrace);
                    }
                }
                else
                {
                    this.Close();
                }
            }
            );
        }

        private void ImageTouch(object sender, View.TouchEventArgs e)
        {
            if (image != null)
            {
                // Only pinch gestures change the image: Down does nothing, and lifting or
                // cancelling any pointer ends the pinch by resetting oldDist.
                switch (e.Event.Action & e.Event.ActionMasked)
                {

                    case MotionEventActions.Down:
                        break;
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                    case MotionEventActions.PointerUp:
                        oldDist = 0;
                        break;

                    case MotionEventActions.PointerDown:
                        // A pinch starts when a second finger lands more than 20 px from the
                        // first; that distance, the current matrix and the midpoint become the
                        // baseline.
                        if (Distance(e.Event) > 20f && oldDist != Distance(e.Event))
                        {
                            oldDist = Distance(e.Event);
                            savedMatrix.Set(currMatrix);
                            mid = Middle(e.Event);
                        }
                        break;

                    case MotionEventActions.Move:
                        var newDist = Distance(e.Event);
                        // Scaling needs an active pinch, fingers more than 50 px apart and a
                        // change of over 20 px from the baseline distance.
                        if (newDist > 50f && oldDist!=0 && oldDist != newDist && Math.Abs(newDist - oldDist) > 20f)
                        {
                            currMatrix.Set(savedMatrix);
                            // Adding 2000 to both distances damps the ratio: going from 300 px to
                            // 400 px gives k = 2400/2300 ≈ 1.043 instead of 1.33. The step is
                            // applied only if currScale times k stays inside (1, 2) and differs by
                            // more than scalestep, so zooming below the fitted size is refused.
                            float k = (newDist+2000 )  / (oldDist+2000 );
                            float newScale = currScale * k;

                            Console.WriteLine(newScale);

                            if(newScale > minScaleR && newScale < maxScaleR && Math.Abs(newScale - currScale) > scalestep)
                            {


                                currScale = newScale;
                                // Scaling around the midpoint saved at PointerDown keeps that
                                // point fixed on screen.
                                currMatrix.PostScale(k, k, mid.X, mid.Y);

                               
                                ImageView view = sender as ImageView;
                                // Center runs before the matrix is assigned to the view.
                                Center();
                                view.ImageMatrix = currMatrix;
                                // The next Move scales on from what is shown now, so its ratio is
                                // taken against this distance.
                                savedMatrix.Set(currMatrix);
                                oldDist = newDist;
                            }
                        }
                        break;
                }
            }
        }

        private float Distance(MotionEvent motionEvent)
        {
            try
            {
                // Distance between the first two pointers; if the second pointer cannot be read,
                // it returns 0, which the Move checks treat as no pinch.
                float x = motionEvent.GetX(0) - motionEvent.GetX(1);
                float y = motionEvent.GetY(0) - motionEvent.GetY(1);
                return (float)Math.Sqrt(x * x + y * y);
            }
            catch
            {
                return 0;
            }
        }

        private PointF Middle(MotionEvent motionEvent)
        {
            // Midpoint of the first two pointers, used as the zoom pivot; it is only called on
            // PointerDown, when a second pointer exists.
            float x = motionEvent.GetX(0) + motionEvent.GetX(1);
            float y = motionEvent.GetY(0) + motionEvent.GetY(1);
            return new PointF(x / 2, y / 2);
        }

        /// <summary>
        /// Maps the bitmap bounds through the current matrix, then shifts the matrix so the image
        /// is centered on any axis where it is smaller than the content layout and has no gap at
        /// either edge otherwise. Example: a scaled height of 400 in an 800 px layout with its top
        /// at 0 gives deltaY = (800 − 400) / 2 − 0 = 200, and a scaled width of 1200 in a 1000 px
        /// layout with its left edge at 50 gives deltaX = −50.
        /// </summary>
        private void Center()
        {
            Matrix mapZoomTransform = new Matrix();
            mapZoomTransform.Set(currMatrix);

            int imageW = image.Width;
            int imageH = image.Height;

            RectF rect = new RectF(0, 0, imageW, imageH);
            mapZoomTransform.MapRect(rect);
            float height = rect.Height();
            float width = rect.Width();
            float deltaX = 0;
            float deltaY = 0;
            // Vertical center

            int screenHeight = contentLayout.Height;
            if (height < screenHeight)
            {
                deltaY = (screenHeight - height) / 2 - rect.Top;
            }
            else if (rect.Top > 0)
            {
                deltaY = -rect.Top;
            }
            else if (rect.Bottom < screenHeight)
            {
                deltaY = contentLayout.Height - rect.Bottom;
            }
            int screenWidth = contentLayout.Width;
            if (width < screenWidth)
            {
                deltaX = (screenWidth - width) / 2 - rect.Left;
            }
            else if (rect.Left > 0)
            {
                deltaX = -rect.Left;
            }
            else if (rect.Right < screenWidth)
            {
                deltaX = screenWidth - rect.Right;
            }
            currMatrix.PostTranslate(deltaX, deltaY);
        }
    }
}
