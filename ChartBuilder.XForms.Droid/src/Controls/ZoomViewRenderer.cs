using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.DynamicAnimation;
using ChartBuilder.XForms.Controls;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Math = System.Math;

namespace ChartBuilder.XForms.Droid.Controls
{
	public class ZoomViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer
	{
		private readonly long _animationDuration = 250;
		private readonly Android.Graphics.Matrix _drawingMatrix = new Android.Graphics.Matrix();
		// Delta used with checking whether the content is either at the default zoom all the way out, or pinned to an edge.
		private readonly float _contentAtDefaultZoomDelta = 0.001f;
		private readonly float _contentPinnedToEdgeDelta = 0.001f;
		private ChartBuilder.XForms.Controls.ZoomView _zoomView { get; set; }
		private ScaleListener _scaleListener { get; set; }
		private ScaleGestureDetector _scaleDetector { get; set; }
		private GestureListener _gestureListener { get; set; }
		private GestureDetector _gestureDetector { get; set; }
		// The ZoomScrollView's clip path, based on its bounds
		private Path _clipPath { get; set; }
		// Content width and content height multiplied by the current scale.
		private float _scaledContentWidth { get; set; }
		private float _scaledContentHeight { get; set; }
		private bool _isScrolling { get; set; }
		private bool _isScaling { get; set; }
		private float _focusX { get; set; }
		private float _focusY { get; set; }
		private bool _wasContentPinnedToLeftEdgeWhenScrollStarted { get; set; }
		private bool _wasContentPinnedToRightEdgeWhenScrollStarted { get; set; }
		private bool _isSwipingHorizontally { get; set; } = true;
		private float _swipeDistance { get; set; }
		private bool _notifiedOnSwipe { get; set; }
		private FlingAnimation _flingAnimationX { get; set; }
		private FlingAnimation _flingAnimationY { get; set; }

		public ZoomViewRenderer(Context context) : base(context)
		{
			// Needed to call OnDraw on the ZoomScrollView and preserve content display when no animations are running
			SetWillNotDraw(false);

			_gestureListener = new GestureListener();
			_gestureDetector = new GestureDetector(Context, _gestureListener);
			_gestureListener.Scrolled += Scrolled;
			_gestureListener.Flung += Flung;
			_gestureListener.DoubleTapped += DoubleTapped;

			_scaleListener = new ScaleListener();
			_scaleDetector = new ScaleGestureDetector(Context, _scaleListener);
			_scaleListener.ScaleStarted += ScaleStarted;
			_scaleListener.Scaled += Scaled;
			_scaleListener.ScaleEnded += ScaleEnded;
		}

		protected override void Dispose(bool disposing)
		{
			_gestureListener.Scrolled -= Scrolled;
			_gestureListener.Flung -= Flung;
			_gestureListener.DoubleTapped -= DoubleTapped;

			_scaleListener.ScaleStarted -= ScaleStarted;
			_scaleListener.Scaled -= Scaled;
			_scaleListener.ScaleEnded -= ScaleEnded;

			base.Dispose(disposing);
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.View> e)
		{
			base.OnElementChanged(e);

			_zoomView = (ZoomView)e.NewElement;
		}

		protected override void OnSizeChanged(int width, int height, int oldWidth, int oldHeight)
		{
			base.OnSizeChanged(width, height, oldWidth, oldHeight);

			// Build the clip path to restrict content within the bounds of the ZoomScrollView
			_clipPath = new Path();
			_clipPath.AddRect(0, 0, width, height, Path.Direction.Cw);
		}

		protected override void OnDraw(Canvas canvas)
		{
			canvas.ClipPath(_clipPath);
			canvas.Concat(_drawingMatrix);
			base.OnDraw(canvas);
		}

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (_zoomView.ApplyTransformToTouchInput)
			{
				Android.Graphics.Matrix inverse = new Android.Graphics.Matrix();
				_drawingMatrix.Invert(inverse);
				e.Transform(inverse);
			}
			return base.DispatchTouchEvent(e);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Stop any animations if a touch event (without moving) reaches the ZoomScrollView
			if (e.Action == MotionEventActions.Down)
			{
				// Gets set to null, so finished animations are also stopped if an animation-object is left behind
				_flingAnimationX?.Cancel();
				_flingAnimationY?.Cancel();
			}

			// Don't allow user input if the zoom view is set to be non-interactive
			if (!_zoomView.IsUserInteractionEnabled)
			{
				return base.OnTouchEvent(e);
			}

			// Apply the current transform before reporting any touch input to the gesture/scale detectors.
			// This reports the touch input as if there was no transformation applied, so panning gestures
			// and such work the same when zoomed in or out as they do when not zoomed.
			if (_zoomView.ApplyTransformToTouchInput)
			{
				e.Transform(_drawingMatrix);
			}

			// Handle scaling or scrolling gestures
			if (!_scaleDetector.OnTouchEvent(e) || !_scaleDetector.IsInProgress)
			{
				_gestureDetector.OnTouchEvent(e);
			}

			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
			{
				if (_isScrolling || _isScaling)
				{
					// Update the scroll if needed when the gesture ends
					UpdateScrollAfterGesture();
				}

				_isScrolling = false;
				_isScaling = false;
				_swipeDistance = 0;
				_isSwipingHorizontally = true;
				_notifiedOnSwipe = false;
			}

			return true;
		}

		private float GetContentWidth()
		{
			return (float)(((ContentView)_zoomView).Content.Width * DeviceDisplay.MainDisplayInfo.Density);
		}

		private float GetContentHeight()
		{
			double height;
			Xamarin.Forms.View child = ((ContentView)_zoomView).Content;
			StackLayout stack = child as StackLayout;
			if (stack != null)
			{
				height = stack.Children.Sum((v) => v.Height + stack.Spacing) - stack.Spacing; // last child doesn't need spacing
			}
			else
			{
				height = ((ContentView)_zoomView).Content.Height;
			}

			height *= DeviceDisplay.MainDisplayInfo.Density;

			return (float)height;
		}

		private void Scrolled(MotionEvent initial, MotionEvent current, float distanceX, float distanceY)
		{
			if (_notifiedOnSwipe)
			{
				return;
			}

			// Store whether the content was initially pinned when the gesture started to be able to check whether a swipe gesture
			// should be interpreted as a horizontal scroll instead when reaching an edge during the gesture.
			if (!_isScrolling)
			{
				float[] values = GetValuesFromDrawingMatrix();
				float scale = values[0];
				float currentTranslationX = values[2];
				var translationBounds = GetTranslationBoundsX(scale);
				float minTranslation = translationBounds.min;
				float maxTranslation = translationBounds.max;

				_wasContentPinnedToLeftEdgeWhenScrollStarted = currentTranslationX >= maxTranslation - _contentPinnedToEdgeDelta;
				_wasContentPinnedToRightEdgeWhenScrollStarted = currentTranslationX <= minTranslation + _contentPinnedToEdgeDelta;
			}

			if (_isSwipingHorizontally)
			{
				_isSwipingHorizontally = Math.Abs(distanceX) > Math.Abs(distanceY);
			}

			float x = initial.GetX();
			bool isContentSmallerThanScreenWidth = GetContentWidth() * GetValuesFromDrawingMatrix()[0] <= Width;
			// Check if the user is swiping right from the left edge.
			if (_isSwipingHorizontally && distanceX < 0)
			{
				bool isAtLeftEdge = x < ZoomView.EdgeOffset;
				if (_wasContentPinnedToLeftEdgeWhenScrollStarted || isAtLeftEdge || isContentSmallerThanScreenWidth)
				{
					_swipeDistance += distanceX;
					if (_swipeDistance < -ZoomView.SwipeThreshold)
					{
						_notifiedOnSwipe = true;
						_zoomView.OnSwipedRight();
					}
					return;
				}
			}

			// Check if the user is swiping left from the right edge.
			if (_isSwipingHorizontally && distanceX > 0)
			{
				bool isAtRightEdge = x > Width - ZoomView.EdgeOffset;
				if (_wasContentPinnedToRightEdgeWhenScrollStarted || isAtRightEdge || isContentSmallerThanScreenWidth)
				{
					_swipeDistance += distanceX;
					if (_swipeDistance > ZoomView.SwipeThreshold)
					{
						_notifiedOnSwipe = true;
						_zoomView.OnSwipedLeft();
					}
					return;
				}
			}

			_swipeDistance = 0;

			_isScrolling = true;

			// Post the translation.
			_drawingMatrix.PostTranslate(-distanceX, -distanceY);

			// Redraw with the new matrix.
			PostInvalidateOnAnimation();

			// Update the applied offset and translations on the ZoomScrollView
			UpdateAppliedValues();
		}

		private void Flung(float velocityX, float velocityY)
		{
			if (_notifiedOnSwipe)
			{
				return;
			}

			// Get the current scale, and translation bounds
			float[] values = GetValuesFromDrawingMatrix();
			float scale = values[0];
			float currentTranslationX = values[2];
			var translationBoundsX = GetTranslationBoundsX(scale);
			float minTranslationX = translationBoundsX.min;
			float maxTranslationX = translationBoundsX.max;

			// Fling animation that will be used to move in the X direction
			_flingAnimationX = null;

			// Use animation if the content is scrollable in the X direction
			if (currentTranslationX > minTranslationX && currentTranslationX < maxTranslationX)
			{
				// Animate the X direction
				var valueHolderX = new FloatValueHolder(currentTranslationX);

				_flingAnimationX = new FlingAnimation(valueHolderX);
				_flingAnimationX.SetStartVelocity(velocityX);
				_flingAnimationX.SetMaxValue(maxTranslationX);
				_flingAnimationX.SetMinValue(minTranslationX);

				// Add listener to transform the drawing matrix during the animation steps
				var listenerX = new DynamicAnimationListener();

				void FlingXUpdated(float value)
				{
					// Move according to change in the x-value
					float xChange = value - currentTranslationX;
					currentTranslationX = value;
					_drawingMatrix.PostTranslate(xChange, 0);

					// Redraw with the new matrix.
					PostInvalidateOnAnimation();
				}

				void FlingXEnded()
				{
					listenerX.Updated -= FlingXUpdated;
					listenerX.Ended -= FlingXEnded;

					_flingAnimationX.RemoveUpdateListener(listenerX);
					_flingAnimationX.RemoveEndListener(listenerX);

					// Update the applied offset and translations on the ZoomScrollView
					UpdateAppliedValues();
				}

				listenerX.Updated += FlingXUpdated;
				listenerX.Ended += FlingXEnded;

				_flingAnimationX.AddUpdateListener(listenerX);
				_flingAnimationX.AddEndListener(listenerX);
			}

			// Handle the Y offset in the same way as the X offset.

			// Get the current scale, and translation bounds
			float currentTranslationY = values[5];
			var translationBoundsY = GetTranslationBoundsY(scale);
			float minTranslationY = translationBoundsY.min;
			float maxTranslationY = translationBoundsY.max;

			// Fling animation that will be used to move in the Y direction
			_flingAnimationY = null;

			// Use animation if the content is scrollable in the Y direction
			if (currentTranslationY > minTranslationY && currentTranslationY < maxTranslationY)
			{
				// Animate the Y direction
				var valueHolderY = new FloatValueHolder(currentTranslationY);

				_flingAnimationY = new FlingAnimation(valueHolderY);
				_flingAnimationY.SetStartVelocity(velocityY);
				_flingAnimationY.SetMaxValue(maxTranslationY);
				_flingAnimationY.SetMinValue(minTranslationY);

				// Add listener to transform the drawing matrix during the animation steps
				var listenerY = new DynamicAnimationListener();

				void FlingYUpdated(float value)
				{
					// Move according to change in the y-value
					float yChange = value - currentTranslationY;
					currentTranslationY = value;
					_drawingMatrix.PostTranslate(0, yChange);

					// Redraw with the new matrix.
					PostInvalidateOnAnimation();
				}

				void FlingYEnded()
				{
					listenerY.Updated -= FlingYUpdated;
					listenerY.Ended -= FlingYEnded;

					_flingAnimationY.RemoveUpdateListener(listenerY);
					_flingAnimationY.RemoveEndListener(listenerY);

					// Update the applied offset and translations on the ZoomScrollView
					UpdateAppliedValues();
				}

				listenerY.Updated += FlingYUpdated;
				listenerY.Ended += FlingYEnded;

				_flingAnimationY.AddUpdateListener(listenerY);
				_flingAnimationY.AddEndListener(listenerY);
			}

			// Start the fling animations
			_flingAnimationX?.Start();
			_flingAnimationY?.Start();
		}

		private void DoubleTapped(MotionEvent e)
		{
			float[] values = GetValuesFromDrawingMatrix();
			float scaleStart = values[0];
			float scaleChange = 1 - scaleStart;

			// Zoom in if we're zoomed out all the way
			if (Math.Abs(scaleChange) < 0 + _contentAtDefaultZoomDelta)
			{
				ZoomInOnDoubleTap(e);
				return;
			}

			var focus = GetZoomOutFocusPoint(values);
			_focusX = focus.x;
			_focusY = focus.y;

			// Animate scale change from the current scale back to 1
			float currentScale = scaleStart;
			var animation = ValueAnimator.OfFloat(0f, 1f);
			animation.SetDuration(_animationDuration);

			void AnimationUpdated(object sender, ValueAnimator.AnimatorUpdateEventArgs args)
			{
				var progression = (float)animation.AnimatedValue;
				var scale = scaleStart + scaleChange * progression;
				var scaleFactor = scale / currentScale;
				currentScale = scale;
				ApplyScaleChange(scaleFactor, _focusX, _focusY);
			}

			void AnimationFinished(object sender, EventArgs args)
			{
				animation.Update -= AnimationUpdated;
				animation.AnimationEnd -= AnimationFinished;
				animation.AnimationCancel -= AnimationFinished;

				// Update the applied offset and translations on the ZoomScrollView
				UpdateAppliedValues();
				UpdateScaledDimensions();
				UpdateScrollAfterGesture();
			}

			animation.Update += AnimationUpdated;
			animation.AnimationEnd += AnimationFinished;
			animation.AnimationCancel += AnimationFinished;

			animation.Start();
		}

		private void ScaleStarted(float focusX, float focusY)
		{
			// Update flags and store current focus point
			_isScaling = true;
			_focusX = focusX;
			_focusY = focusY;
		}

		private void Scaled(float scaleFactor, float focusX, float focusY)
		{
			float[] values = GetValuesFromDrawingMatrix();

			// Clamp the scale between the ZoomViews maximum and minimum scale settings
			scaleFactor = ClampScaleFactor(values, scaleFactor);

			ApplyScaleChange(scaleFactor, focusX, focusY);
		}

		private void ScaleEnded()
		{
			UpdateScaledDimensions();
		}

		private void ZoomInOnDoubleTap(MotionEvent e)
		{
			// This is called whenever the content is not zoomed in.
			float contentWidth = GetContentWidth();
			float contentHeight = GetContentHeight();

			var maxScaleFocus = GetMaximumScaleFocus(contentWidth, contentHeight);
			float maxFocusX = maxScaleFocus.x;
			float maxFocusY = maxScaleFocus.y;

			var minScaleFocus = GetMinimumScaleFocus(contentWidth, contentHeight);
			float minFocusX = minScaleFocus.x;
			float minFocusY = minScaleFocus.y;

			// Apply double tap focus for zoom in
			_focusX = Math.Max(minFocusX, Math.Min(e.GetX(), maxFocusX));
			_focusY = Math.Max(minFocusY, Math.Min(e.GetY(), maxFocusY));

			// Animate scale change from 1 to the maximum scale setting
			float currentScale = 1;
			var animation = ValueAnimator.OfFloat(0, 1);
			animation.SetDuration(_animationDuration);

			void AnimationUpdated(object sender, ValueAnimator.AnimatorUpdateEventArgs args)
			{
				float progression = (float)animation.AnimatedValue;
				float scale = 1f + (_zoomView.MaximumZoomScale - 1f) * progression;
				float scaleFactor = scale / currentScale;
				currentScale = scale;
				ApplyScaleChange(scaleFactor, _focusX, _focusY);
			}

			void AnimationFinished(object sender, EventArgs args)
			{
				animation.Update -= AnimationUpdated;
				animation.AnimationEnd -= AnimationFinished;
				animation.AnimationCancel -= AnimationFinished;

				// Update the applied offset and translations on the ZoomScrollView
				UpdateAppliedValues();
				UpdateScaledDimensions();
			}

			animation.Update += AnimationUpdated;
			animation.AnimationEnd += AnimationFinished;
			animation.AnimationCancel += AnimationFinished;

			animation.Start();
		}

		private void ApplyScaleChange(float scaleFactor, float focusX, float focusY)
		{
			var transform = new Android.Graphics.Matrix();

			// Move focus point to origin.
			transform.PostTranslate(-focusX, -focusY);

			// Scale about origin.
			transform.PostScale(scaleFactor, scaleFactor);

			// Translate the scaled focus point to center of screen.
			float xChange = focusX - _focusX;
			float yChange = focusY - _focusY;
			transform.PostTranslate(focusX + xChange, focusY + yChange);

			// Post the translations.
			_drawingMatrix.PostConcat(transform);

			// Store current focus point to be used at next step.
			_focusX = focusX;
			_focusY = focusY;

			// Redraw affected parts of the view
			PostInvalidateOnAnimation();

			// Update the applied offset and translations on the ZoomScrollView
			UpdateAppliedValues();
		}

		private void UpdateScaledDimensions()
		{
			float[] values = GetValuesFromDrawingMatrix();
			float scale = values[0];

			_scaledContentWidth = GetContentWidth() * scale;
			_scaledContentHeight = GetContentHeight() * scale;
		}

		private float[] GetValuesFromDrawingMatrix()
		{
			float[] values = new float[9];
			_drawingMatrix.GetValues(values);

			return values;
		}

		private void UpdateAppliedValues()
		{
			float[] values = GetValuesFromDrawingMatrix();

			_zoomView.AppliedScale = values[0]; // MScaleX
			_zoomView.AppliedTranslationX = values[2]; // TransX
			_zoomView.AppliedTranslationY = values[5]; // TransY
		}

		private void UpdateScrollAfterGesture()
		{
			// Get the current matrix values and update scroll if needed
			float[] values = GetValuesFromDrawingMatrix();

			// Either update content x- or y-translation if needed
			bool shouldAdjustTranslationX = ShouldAdjustTranslationX(values, out float distanceX);
			bool shouldAdjustTranslationY = ShouldAdjustTranslationY(values, out float distanceY);
			if (shouldAdjustTranslationX || shouldAdjustTranslationY)
			{
				// Animate to the adjusted translation
				float aggregateDistanceX = 0;
				float aggregateDistanceY = 0;

				var animation = ValueAnimator.OfFloat(0f, 1f);
				animation.SetDuration(_animationDuration);

				void AnimationUpdated(object sender, ValueAnimator.AnimatorUpdateEventArgs args)
				{
					float progression = (float)animation.AnimatedValue;
					float animationDistanceX = distanceX * progression;
					float animationDistanceY = distanceY * progression;
					_drawingMatrix.PostTranslate(animationDistanceX - aggregateDistanceX, animationDistanceY - aggregateDistanceY);
					aggregateDistanceX = animationDistanceX;
					aggregateDistanceY = animationDistanceY;

					// Redraw affected parts of the view
					PostInvalidateOnAnimation();
				}

				void AnimationEnded(object sender, EventArgs args)
				{
					animation.Update -= AnimationUpdated;
					animation.AnimationEnd -= AnimationEnded;

					// Update the applied offset and translations on the ZoomScrollView
					UpdateAppliedValues();
				}

				animation.Update += AnimationUpdated;
				animation.AnimationEnd += AnimationEnded;

				animation.Start();
			}
		}

		// Check if translationX needs to be adjusted after moving, to keep content in view.
		// return true and the distance to move if we should adjust the translation.
		private bool ShouldAdjustTranslationX(float[] values, out float distance)
		{
			float currentTranslation = values[2];
			float scale = values[0];
			float scaledCanvasWidth = Width * scale;

			// Don't allow horizontal scaling down into empty space (small scale values on the drawing matrix).
			// Check if the content is smaller than the full content width, and adjust scaling if needed.
			if (GetContentWidth() * scale < Width)
			{
				float leftMargin = (Width - scaledCanvasWidth) / 2f;
				distance = leftMargin - currentTranslation;
				return true;
			}
			else
			{
				// Get min and max translation values
				var translationBounds = GetTranslationBoundsX(scale);
				float minTranslation = translationBounds.min;
				float maxTranslation = translationBounds.max;

				// Check if the content is larger than the maximum translation bounds allow, and move if needed
				if (currentTranslation > maxTranslation)
				{
					distance = maxTranslation - currentTranslation;
					return true;
				}
				// Check if the content is lower than the minimum translation bounds allow, and move if needed
				else if (currentTranslation < minTranslation)
				{
					distance = minTranslation - currentTranslation;
					return true;
				}
			}

			distance = 0;
			return false;
		}

		// Check if translationY needs to be adjusted after moving, to keep content in view.
		// return true and the distance to move if we should adjust the translation.
		private bool ShouldAdjustTranslationY(float[] values, out float distance)
		{
			float currentTranslation = values[5];
			float scale = values[4];
			float scaledCanvasHeight = Height * scale;

			// Don't allow vertical scaling down into empty space (small scale values on the drawing matrix).
			// Check if the content is smaller than the full content height, and adjust scaling if needed.
			if (GetContentHeight() * scale < Height)
			{
				float topMargin = (Height - scaledCanvasHeight) / 2f;
				distance = topMargin - currentTranslation;
				return true;
			}
			else
			{
				// Get min and max translation values
				var translationBounds = GetTranslationBoundsY(scale);
				float minTranslation = translationBounds.min;
				float maxTranslation = translationBounds.max;

				// Check if translation is too high and scrolling needs to be stopped
				if (currentTranslation > maxTranslation)
				{
					distance = maxTranslation - currentTranslation;
					return true;
				}
				// Check if translation is too low and scrolling needs to be stopped
				else if (currentTranslation < minTranslation)
				{
					distance = minTranslation - currentTranslation;
					return true;
				}
			}

			distance = 0;
			return false;
		}

		private (float min, float max) GetTranslationBoundsX(float scale)
		{
			// If the content is wider than the ZoomScrollView we can utilize the space perfectly
			float contentWidth = GetContentWidth();
			if (contentWidth > Width)
			{
				float scaledCanvasWidth = contentWidth * scale;
				float minTranslation = -(scaledCanvasWidth - Width);
				float maxTranslation = 0;
				return (minTranslation, maxTranslation);
			}
			// If the content is narrower than the ZoomScrollView, we just constrain the translation to move the content at most to the edges.
			else
			{
				// What to clamp the translation to while content == ZoomScrollView.Content,
				// unaffected by scaledContentWidth or scaledContentHeight.
				float unscaledCanvasWidth = Width * scale;
				float defaultTranslation = (Width - unscaledCanvasWidth) / 2f;

				// How much diff there is between scaled and defaultTranslation.
				// Can be thought of as "how much smaller" than the ScrollView the content is.
				float scaledCanvasWidth = contentWidth * scale;
				float deltaWidth = (scaledCanvasWidth - Width) / 2f;

				float minTranslation = defaultTranslation - deltaWidth;
				float maxTranslation = defaultTranslation + deltaWidth;
				return (minTranslation, maxTranslation);
			}
		}

		private (float min, float max) GetTranslationBoundsY(float scale)
		{
			// If the content is taller than the ZoomScrollView we can utilize the space perfectly
			float contentHeight = GetContentHeight();
			if (contentHeight > Height)
			{
				float scaledCanvasHeight = contentHeight * scale;
				float minTranslation = -(scaledCanvasHeight - Height);
				float maxTranslation = 0;
				return (minTranslation, maxTranslation);
			}
			// If the content is narrower than the ZoomScrollView, we just constrain the translation to move the content at most to the edges.
			else
			{
				// What to clamp the translation to while content == ZoomScrollView.Content,
				// unaffected by scaledContentWidth or scaledContentHeight.
				float unscaledCanvasHeight = Height * scale;
				float defaultTranslation = (Height - unscaledCanvasHeight) / 2f;

				// How much diff there is between scaled and defaultTranslation.
				// Can be thought of as "how much smaller" than the ScrollView the content is.
				float scaledCanvasHeight = contentHeight * scale;
				float deltaHeight = (scaledCanvasHeight - Height) / 2f;

				float minTranslation = defaultTranslation - deltaHeight;
				float maxTranslation = defaultTranslation + deltaHeight;
				return (minTranslation, maxTranslation);
			}
		}

		private float ClampScaleFactor(float[] values, float scaleFactor)
		{
			// Get the current scale to apply the scale factor on
			float currentScaleX = values[0];

			// Clamp the scale between the maximum and minimum zoom scales
			float newScale = currentScaleX * scaleFactor;
			if (newScale > _zoomView.MaximumZoomScale)
			{
				return _zoomView.MaximumZoomScale / currentScaleX;
			}
			else if (newScale < _zoomView.MinimumZoomScale)
			{
				return _zoomView.MinimumZoomScale / currentScaleX;
			}
			else
			{
				return scaleFactor;
			}
		}

		private (float x, float y) GetMaximumScaleFocus(float contentWidth, float contentHeight)
		{
			// We know the displaying bounds will be between (centerX, centerY) and (zoomScrollView.Width, zoomScrollView.Height)
			// We know the full displaying area is scaled around the focus point,
			// meaning that scaledDeltaX = focusX - centerX, and
			// scaledDeltaY = focusY - centerY.
			// With the scaling factor being unkown, we can express the same thing as:
			// contentWidth * scaleFactor = zoomScrollView.Width + deltaX, and
			// contentHeight * scaleFactor = zoomScrollView.Height + deltaY, where
			// deltaX == focusX - centerX, or focusX = centerX + deltaX, and
			// deltaY == focusY - centerY, or focusY = centerY + deltaY, respectively.

			// Any available focus point for double tapped zooming needs to still result in the result being available all the way out to the bounds
			// when reaching MaximumZoomScale.

			// Basic center, which is the offset to start drawing the content from.
			float centerX = (Width - contentWidth) / 2f;
			float centerY = (Height - contentHeight) / 2f;

			// Delta as in the delta between the equations. At maximum zoom.
			float deltaX = (contentWidth * _zoomView.MaximumZoomScale - Width);
			float deltaY = (contentHeight * _zoomView.MaximumZoomScale - Height);

			// Focus at maximum scale can be calculated as:
			float maxFocusX = (deltaX + centerX * _zoomView.MaximumZoomScale) / (_zoomView.MaximumZoomScale - 1);
			float maxFocusY = (deltaY + centerY * _zoomView.MaximumZoomScale) / (_zoomView.MaximumZoomScale - 1);

			return (maxFocusX, maxFocusY);
		}

		private (float x, float y) GetMinimumScaleFocus(float contentWidth, float contentHeight)
		{
			// Similar as for GetMaximumScaleFocus, but 'backwards'.

			float centerX = (Width - contentWidth) / 2f; // The x-center of the wiew, from where to draw the content.
			float centerY = (Height - contentHeight) / 2f;

			float minFocusX = centerX * _zoomView.MaximumZoomScale / (_zoomView.MaximumZoomScale - 1);
			float minFocusY = centerY * _zoomView.MaximumZoomScale / (_zoomView.MaximumZoomScale - 1);

			return (minFocusX, minFocusY);
		}

		private (float x, float y) GetZoomOutFocusPoint(float[] values)
		{
			// This is called whenever the content is zoomed in, to zoom out towards a point fully containing the content displaying area
			float fullContentWidth = GetContentWidth();
			float fullContentHeight = GetContentHeight();

			// Get half of the amount of remaining width / height not covered by the display area at the current scale,
			// i.e. the offset towards the content displaying area at the maximum scale (not zoomed in).
			float viewWidthDeltaFromCenter = (Width - fullContentWidth) / 2f;
			float viewHeightDeltaFromCenter = (Height - fullContentHeight) / 2f;

			// Scale in X and Y
			float scaleX = values[0];
			float scaleY = values[4];

			// Content dimensions scaled, i.e. the full displaying area width / height at current scale.
			float scaledContentWidth = fullContentWidth * scaleX;
			float scaledContentHeight = fullContentHeight * scaleY;

			// The top-left position of the displaying area at the current scale.
			float scaledDisplayingTopLeftX = values[2] + viewWidthDeltaFromCenter * scaleX;
			float scaledDisplayingTopLeftY = values[5] + viewHeightDeltaFromCenter * scaleY;

			// The result can be calulated by solving the equations:
			// (fullContentWidth - scaledContentWidth) * zoomOutFocus / fullContentWidth + scaledDisplayingTopLeftX = viewWidthDeltaFromCenter, and
			// (fullContentHeight - scaledContentHeight) * zoomOutFocus / fullContentHeight + scaledDisplayingTopLeftY = viewHeightDeltaFromCenter.
			float zoomOutFocusX = (-viewWidthDeltaFromCenter * scaledContentWidth + scaledDisplayingTopLeftX * fullContentWidth) / (-scaledContentWidth + fullContentWidth);
			float zoomOutFocusY = (-viewHeightDeltaFromCenter * scaledContentHeight + scaledDisplayingTopLeftY * fullContentHeight) / (-scaledContentHeight + fullContentHeight);

			return (zoomOutFocusX, zoomOutFocusY);
		}
	}

	public class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
	{
		public event Action<float, float> ScaleStarted;
		public event Action<float, float, float> Scaled;
		public event Action ScaleEnded;

		public override bool OnScaleBegin(ScaleGestureDetector detector)
		{
			ScaleStarted?.Invoke(detector.FocusX, detector.FocusY);
			return base.OnScaleBegin(detector);
		}

		public override bool OnScale(ScaleGestureDetector detector)
		{
			Scaled?.Invoke(detector.ScaleFactor, detector.FocusX, detector.FocusY);
			return true;
		}

		public override void OnScaleEnd(ScaleGestureDetector detector)
		{
			ScaleEnded?.Invoke();
			base.OnScaleEnd(detector);
		}
	}

	public class GestureListener : GestureDetector.SimpleOnGestureListener
	{
		public event Action<MotionEvent, MotionEvent, float, float> Scrolled;
		public event Action<float, float> Flung;
		public event Action<MotionEvent> DoubleTapped;

		public override bool OnScroll(MotionEvent initial, MotionEvent current, float distanceX, float distanceY)
		{
			Scrolled?.Invoke(initial, current, distanceX, distanceY);
			return true;
		}

		public override bool OnFling(MotionEvent down, MotionEvent up, float velocityX, float velocityY)
		{
			Flung?.Invoke(velocityX, velocityY);
			return true;
		}

		public override bool OnDoubleTap(MotionEvent e)
		{
			DoubleTapped?.Invoke(e);
			return base.OnDoubleTap(e);
		}
	}

	public class DynamicAnimationListener : Java.Lang.Object, DynamicAnimation.IOnAnimationUpdateListener, DynamicAnimation.IOnAnimationEndListener
	{
		public event Action<float> Updated;
		public event Action Ended;

		public void OnAnimationUpdate(DynamicAnimation animation, float value, float velocity)
		{
			Updated?.Invoke(value);
		}

		public void OnAnimationEnd(DynamicAnimation animation, bool canceled, float value, float velocity)
		{
			Ended?.Invoke();
		}
	}
}
