/*
 * Custom Android view that turns SVG text or a raw resource id into up to three drawables (a
 * normal one plus optional recolored variants for the pressed or selected state and the disabled
 * state) and draws whichever one matches the view's current state. Every change to the source, to
 * a color mapping or to the viewport transform goes through FinishInit. FinishInit cancels any
 * load still running, disposes the old drawables and reloads them, either on a thread-pool task or
 * inline. A finished load is handed to SetImageDrawable and UpdateDrawable, which record the
 * drawable's intrinsic size and then ask for a relayout or only a redraw. OnMeasure sizes the view
 * from that intrinsic size and its aspect ratio, and ConfigureBounds places the drawable inside
 * the padding according to FillMode and Gravity.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using XamSvg.Draw;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Color = Android.Graphics.Color;
using Size = System.Drawing.Size;

namespace XamSvg
{
    /// <summary>
    /// Register exposes the type to the Java side under this name, which is the name layout XML
    /// uses to inflate it.
    /// </summary>
    [Register("xamsvg.SvgImageView")]
    [DesignTimeVisible(true)]
    public class SvgImageView : View, System.ComponentModel.IComponent
    {
        /// <summary>
        /// Tag for the Android Log.Error messages written when a color mapping or an SVG cannot be
        /// parsed.
        /// </summary>
        public const string LogTag = "svg";
        /// <summary>
        /// Shared counter for all instances; each new view takes the current value and increments
        /// it, so the first view gets 1 and the next gets 2.
        /// </summary>
        static int lastSvgId = 1;
        /// <summary>
        /// Used only to tell instances apart in trace and error messages, in the trace overlay
        /// drawn by OnDraw, and as SvgPictureDrawable.SvgId.
        /// </summary>
        readonly int svgId = lastSvgId++;

        /// <summary>
        /// Fallback markup that LoadDrawables passes to SvgFactory when the requested image yields
        /// nothing; it is loaded with no color mapper, so state recoloring never applies to it.
        /// </summary>
        const string ErrorSvg = "string:\r<svg viewBox=\"0 0 16.002 16.002\">\r\n"
            + "\t<path fill=\"#ff0002\" d=\"m8 0c-3.1461-.043511-6.1794 1.9794-7.3713 4.887-1.2444 2.8567-.60001 6.4054 1.5804 8.6341 2.0982 2.2587 5.5554 3.0825 8.4502 2.0285 3.001-1.0192 5.2127-3.9676 5.3313-7.1378.199-3.0815-1.588-6.1609-4.348-7.5366-1.122-.57663-2.3819-.87752-3.643-.8756z\"/>\r\n"
            + "\t<path fill=\"#fff\" d=\"m12.99 10.677c-.772.771-1.543 1.542-2.315 2.313-.8913-.892-1.7827-1.784-2.674-2.676-.8917.892-1.7833 1.784-2.675 2.676-.7713-.771-1.5427-1.542-2.314-2.313.892-.8927 1.784-1.7853 2.676-2.678-.892-.8913-1.784-1.7827-2.676-2.674.7713-.771 1.5427-1.542 2.314-2.313.8917.8913 1.7833 1.7827 2.675 2.674l2.674-2.674c.77167.771 1.5433 1.542 2.315 2.313l-2.676 2.674c.892.89267 1.784 1.7853 2.676 2.678z\"/>\r\n"
            + "\t<g>\r\n"
            + "\t\t<path d=\"m4.0446 3.962.35742-.03125c.016927.14323.056315.26074.11816.35254.061848.091797.15788.16602.28809.22266.13021.056641.27669.084961.43945.084961.14453 3e-7.27213-.021484.38281-.064453.1106-.043.1929-.1019.247-.1768.054-.0748.081-.1565.081-.2451 0-.0898-.026-.1683-.0781-.2353-.0521-.0671-.138-.1234-.2578-.169-.0768-.0299-.2467-.0765-.5098-.1396-.263-.0632-.4472-.1227-.5527-.1787-.1367-.0716-.2386-.1605-.3057-.2666-.067-.1062-.1005-.225-.1005-.3565 0-.1445.041-.2796.123-.4053.082-.1256.2018-.221.3594-.2861.15755-.065101.33268-.097653.52539-.097656.21224.0000029.39941.034183.56152.10254.16211.068362.28678.16895.37402.30176.087237.13281.13411.28321.14062.45117l-.3632.0274c-.0196-.181-.0857-.3177-.1983-.4102-.1126-.0924-.279-.1387-.499-.1387-.2292 0-.3962.042-.501.126s-.1572.1852-.1572.3037c-7e-7.10287.037109.1875.11133.25391.072916.066408.26335.13444.57129.2041.30794.069663.5192.13054.63379.18262.16666.076824.28971.17415.36914.29199.079425.11784.11914.25358.11914.40723-.0000025.15234-.043622.2959-.13086.43066-.0871.1348-.2125.2396-.3759.3145s-.3473.1123-.5517.1123c-.2591 0-.4763-.0378-.6514-.1133s-.3125-.1891-.4121-.3408-.152-.3232-.1572-.5147z\"/>\r\n"
            + "\t\t<path d=\"m7.6637 4.882-1.1094-2.8633h.41016l.74414 2.0801c.059895.16667.11002.32292.15039.46875.044269-.15625.095702-.3125.1543-.46875l.77344-2.0801h.38672l-1.1211 2.8633z\"/>\r\n"
            + "\t\t<path d=\"m10.857 3.7589v-.33594l1.2129-.00195v1.0625c-.1862.14844-.37826.26009-.57617.33496-.19792.07487-.40104.1123-.60938.1123-.28125 0-.53678-.060221-.7666-.18066-.23-.1204-.4035-.2946-.5207-.5224-.1172-.2279-.1758-.4825-.1758-.7637-3e-7-.27864.058268-.53874.1748-.78027.11654-.24153.28418-.4209.50293-.53809.21875-.11718.4707-.17578.75586-.17578.20703.0000029.3942.033532.56152.10059.16732.06706.2985.16048.39355.28027s.16732.27604.2168.46875l-.3418.09375c-.04297-.14583-.09636-.26041-.16016-.34375-.0638-.083331-.15495-.15006-.27344-.2002-.11849-.050128-.25-.075193-.39453-.075195-.17318.0000026-.32292.02637-.44922.079102-.1263.052737-.22819.12207-.30566.20801-.07748.08594-.1377.18034-.18066.2832-.072917.17709-.10938.36914-.10938.57617-6e-7.25521.043945.46875.13184.64062.087889.17188.21582.29948.38379.38281.16797.083334.34635.125.53516.125.16406 3e-7.32422-.031575.48047-.094727.15625-.063151.27474-.13053.35547-.20215v-.5332z\"/>\r\n"
            + "\t\t<path d=\"m5.1456 8.9503v-2.0742h.31641v.29492c.1524-.2279.3724-.3418.6602-.3418.125.0000022.23991.022463.34473.067383.10482.044924.18327.10384.23535.17676.052081.072919.08854.15951.10938.25977.013019.065106.019529.17904.019531.3418v1.2754h-.35156v-1.2617c.0001-.1434-.0136-.2505-.0409-.3214-.0273-.071-.0758-.1276-.1455-.17-.0697-.0423-.1514-.0634-.2451-.0634-.1498 0-.279.0475-.3877.1425-.1087.0951-.1631.2754-.1631.5411v1.1328z\"/>\r\n"
            + "\t\t<path d=\"m7.2413 7.9132c0-.3842.1068-.6687.3204-.8536.1783-.1536.3958-.2304.6523-.2304.28515.0000022.51823.093427.69922.28027.18099.18685.27148.44499.27148.77441-.000002.26693-.040041.47689-.12012.62988-.0801.1529-.1966.2718-.3496.3564s-.32.1269-.501.1269c-.2904 0-.5251-.0931-.7041-.2793-.179-.1861-.2686-.4544-.2686-.8046zm.36133 0c-5e-7.26563.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448 2e-7.31966-.066406.43555-.19922.116-.1328.174-.3353.174-.6075 0-.2565-.0583-.4508-.1748-.583-.1166-.1321-.2614-.1982-.4346-.1982-.17578.0000019-.32162.065757-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n"
            + "\t\t<path d=\"m10.366 8.6358.05078.31055c-.09896.020833-.1875.03125-.26562.03125-.1276 0-.22656-.020182-.29688-.060547-.0698-.0404-.1193-.0935-.1479-.1592-.0287-.0658-.043-.2041-.043-.4151v-1.1934h-.25781v-.27344h.25781v-.51367l.34961-.21094v.72461h.35352v.27344h-.35352v1.2129c-.000001.10026.0062.16471.01856.19336.01237.028646.03255.051433.06055.068359.02799.016927.06803.025391.12012.025391.03906 3e-7.09049-.00456.1543-.013672z\"/>\r\n"
            + "\t\t<path d=\"m3.1955 13.086v-1.8008h-.31055v-.27344h.31055v-.2207c-4e-7-.13932.012369-.24284.037109-.31055.033854-.09114.093424-.16504.17871-.22168s.20475-.08496.3584-.08496c.098957.000003.20833.01172.32812.03516l-.052734.30664c-.072918-.01302-.14193-.01953-.20703-.01953-.10677.000003-.18229.02279-.22656.06836-.044272.04557-.066407.13086-.066406.25586v.19141h.4043v.27344h-.4043v1.8008z\"/>\r\n"
            + "\t\t<path d=\"m4.09 12.049c-1e-7-.38411.10677-.66862.32031-.85352.17838-.15364.39583-.23047.65234-.23047.28515.000002.51823.09343.69922.28027.18099.18685.27148.44499.27148.77441-.0000021.26693-.040041.47689-.12012.62988-.08008.153-.19662.27181-.34961.35644-.153.08463-.31999.12695-.50098.12695-.29037 0-.52507-.0931-.7041-.2793-.179-.185-.2685-.453-.2685-.804zm.36133 0c-4e-7.26562.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448.000001.31966-.06641.43555-.19922.11588-.13281.17383-.33529.17383-.60742-.0000017-.25651-.05827-.45084-.1748-.58301-.11654-.13216-.26139-.19824-.43457-.19824-.17578.000002-.32162.06576-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n"
            + "\t\t<path d=\"m7.8068 13.086v-.30469c-.16146.23438-.38086.35156-.6582.35156-.1224 0-.23665-.02344-.34277-.07031s-.1849-.10579-.23633-.17676c-.051433-.07096-.087565-.15788-.1084-.26074-.014323-.06901-.021485-.17838-.021484-.32812v-1.2852h.35156v1.1504c-6e-7.18359.00716.30729.021484.37109.022135.09245.06901.16504.14062.21777.071614.05274.16016.0791.26562.0791.10547 0 .20443-.02702.29688-.08106.092446-.05404.15788-.1276.19629-.2207s.057616-.22819.057617-.40527v-1.1113h.35156v2.0742z\"/>\r\n"
            + "\t\t<path d=\"m8.674 13.086v-2.0742h.31641v.29492c.15234-.22786.37239-.3418.66016-.3418.125.000002.23991.02246.34473.06738s.18327.10384.23535.17676.08854.15951.10938.25977c.01302.06511.01953.17904.01953.3418v1.2754h-.35156v-1.2617c-.000002-.14323-.013673-.25032-.041016-.32129-.027345-.07096-.075848-.1276-.14551-.16992-.069663-.04232-.15137-.06347-.24512-.06348-.14974.000002-.27897.04753-.3877.14258-.10872.09505-.16309.27539-.16309.54102v1.1328z\"/>\r\n"
            + "\t\t<path d=\"m12.246 13.086v-.26172c-.13151.20573-.32487.30859-.58008.30859-.16537 0-.31738-.04557-.45606-.13672-.13867-.09114-.24609-.21842-.32227-.38184-.07617-.16341-.11426-.35124-.11426-.56348 0-.20703.03451-.39486.10352-.56348s.17253-.29785.31055-.3877c.13802-.08984.29232-.13476.46289-.13477.125.000002.23633.02637.33398.0791.09765.05274.17708.12142.23828.20606v-1.0273h.34961v2.8633zm-1.1113-1.0352c-.000001.26563.05599.46419.16797.5957s.24414.19727.39648.19726c.15364.000001.28418-.06283.3916-.18848s.16113-.31738.16113-.5752c-.000001-.28385-.05469-.49219-.16406-.625-.10938-.13281-.24414-.19922-.4043-.19922-.15625.000002-.28678.0638-.3916.19141s-.15723.32878-.15723.60352z\"/>\r\n"
            + "\t</g>\r\n"
            + "</svg>\r\n";

        /// <summary>
        /// Runs once, before the first instance is created, so Setup.InitSvgLib has run before any
        /// SvgFactory call made by this class.
        /// </summary>
        static SvgImageView()
        {
            Setup.InitSvgLib();
        }

        /// <summary>
        /// PreInit copies TraceEnabled from this logger when the view is constructed, so assigning
        /// a different Logger later does not change traceEnabled.
        /// </summary>
        ILogger logger = Config.NativeLogger;

        [Browsable(false)]
        public ILogger Logger
        {
            get => logger;
            set => logger = value;
        }

        /// <summary>
        /// When true, SetImageDrawable reports that a new drawable with a different intrinsic size
        /// needs a relayout; when false, a new drawable only triggers a redraw.
        /// </summary>
        [Browsable(true)]
        public bool AdjustViewBounds { get; set; } = true;

        /// <summary>
        /// Read by FinishInit: when true and the site is not in design mode, decoding runs on
        /// Task.Run; otherwise it runs inline in the caller.
        /// </summary>
        [Browsable(true)]
        public bool IsLoadAsync { get; set; } = true;

        /// <summary>
        /// Read only by ConfigureBounds, and only when FillMode is None.
        /// </summary>
        [Browsable(true)]
        public GravityFlags Gravity { get; set; } = GravityFlags.Center;

        /// <summary>
        /// Intrinsic size of the current main drawable: 0 before the first load and -1 after the
        /// drawable is cleared; OnMeasure and OnDraw treat any value that is not positive as having
        /// no image.
        /// </summary>
        [Browsable(true)]
        public int DrawableWidth { get; private set; }
        [Browsable(true)]
        public int DrawableHeight { get; private set; }
        /// <summary>
        /// PreInit sets this to true; while it is true, a pressed view draws ImageSelectedDrawable
        /// when that variant exists.
        /// </summary>
        [Browsable(true)]
        public bool IsHighlightOnPressedEnabled { get; set; }

        /// <summary>
        /// PreInit sets this to true; while it is true, a selected view draws ImageSelectedDrawable
        /// when that variant exists.
        /// </summary>
        [Browsable(true)]
        public bool IsSelectionEnabled { get; set; }

        bool autoMirrored;
        [Browsable(true)]
        public bool AutoMirrored
        {
            get => autoMirrored;
            set
            {
                // The field is kept as well, because FinishInitInternal copies it onto drawables
                // that are loaded later.
                autoMirrored = value;
                if (imageDrawable != null)
                    imageDrawable.AutoMirrored = value;
                if (ImageSelectedDrawable != null)
                    ImageSelectedDrawable.AutoMirrored = value;
                if (ImageDisabledDrawable != null)
                    ImageDisabledDrawable.AutoMirrored = value;
                PostInvalidate();
            }
        }

        /// <summary>
        /// Overridden so that changing the direction passes it on to the drawables straight away,
        /// instead of waiting for the next measure or attach.
        /// </summary>
        public override LayoutDirection LayoutDirection
        {
            get => base.LayoutDirection;
            set
            {
                base.LayoutDirection = value;
                UpdateLayoutDirection();
                PostInvalidate();
            }
        }

        /// <summary>
        /// Passes the view's layout direction to all three drawables; it is called from the
        /// LayoutDirection setter, after each load, at the end of OnMeasure and from
        /// OnAttachedToWindow.
        /// </summary>
        void UpdateLayoutDirection()
        {
            // On API 19 and later the method returns early while the direction is unresolved, so a
            // value that is not yet final never reaches the drawables.
            if ((int)Build.VERSION.SdkInt >= 19 && !IsLayoutDirectionResolved)
                return;
            // SvgPictureDrawable takes the direction through its own property; any other drawable
            // type gets the framework's SetLayoutDirection, which exists only from API 23.
            if (imageDrawable is SvgPictureDrawable d)
                d.MyLayoutDirection = LayoutDirection;
            else if ((int)Build.VERSION.SdkInt >= 23)
                imageDrawable?.SetLayoutDirection(LayoutDirection);

            // These variants are cast directly; the loader stores only SvgPictureDrawable
            // instances in them.
            if (ImageSelectedDrawable != null)
                ((SvgPictureDrawable)ImageSelectedDrawable).MyLayoutDirection = LayoutDirection;

            if (ImageDisabledDrawable != null)
                ((SvgPictureDrawable)ImageDisabledDrawable).MyLayoutDirection = LayoutDirection;
        }

        /// <summary>
        /// Backs IComponent.Site; Site.DesignMode decides whether loading runs inline and whether
        /// the designer fallback is tried.
        /// </summary>
        System.ComponentModel.ISite site;

        public System.ComponentModel.ISite Site
        {
            get => site;
            set
            {
                site = value;
                logger.Trace(() => $"ISite set. DesignMode:{value?.DesignMode}");
            }
        }

        /// <summary>
        /// Hides View's member; raised from Dispose(true) after the pending load has been
        /// cancelled.
        /// </summary>
        public new event EventHandler Disposed;

        /// <summary>
        /// Constructor used when the Java side creates the managed peer; no attributes are read
        /// here, so nothing loads until a source is set.
        /// </summary>
        public SvgImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            PreInit();
        }

        /// <summary>
        /// Creates a view with no source; an image appears only after Svg or SetSvg is called.
        /// </summary>
        public SvgImageView(Context context)
            : base(context)
        {
            PreInit();
        }

        /// <summary>
        /// Inflation path from layout XML; Init reads the view's attributes and starts the first
        /// load.
        /// </summary>
        public SvgImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            PreInit();
            Init(context, attrs);
        }

        public SvgImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            PreInit();
            Init(context, attrs, defStyle);
        }

        public SvgImageView(Context context, IAttributeSet attrs, int defStyle, int defStyleRes)
            : base(context, attrs, defStyle, defStyleRes)
        {
            PreInit();
            Init(context, attrs, defStyle, defStyleRes);
        }

        /// <summary>
        /// The mapping fields are assigned directly rather than through their properties, so
        /// assigning Svg triggers one FinishInit instead of four.
        /// </summary>
        public SvgImageView(Context context, string svgString, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null)
            : base(context)
        {
            PreInit();
            colorMapping = colorMappingString;
            colorMappingSelected = colorMappingSelectedString;
            colorMappingDisabled = colorMappingDisabledString;
            Svg = svgString;
        }

        /// <summary>
        /// Loads from a raw resource; clearing svg is required because FinishInitInternal prefers
        /// the string whenever it is not blank. Always returns true; the load itself may still
        /// finish later and may end with the error image.
        /// </summary>
        public bool SetSvg(Context context, int svgRawResourceId, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null)
        {
            colorMapping = colorMappingString;
            colorMappingSelected = colorMappingSelectedString;
            colorMappingDisabled = colorMappingDisabledString;
            this.svg = null;
            this.svgRawResourceId = svgRawResourceId;
            FinishInit(context);
            return true;
        }

        /// <summary>
        /// Shared by every constructor and run before Init, so XML attributes such as traceEnabled
        /// override the values set here.
        /// </summary>
        void PreInit()
        {
            IsHighlightOnPressedEnabled = true;
            IsSelectionEnabled = true;
            traceEnabled = Logger.TraceEnabled;
            // The view starts on a software layer; OnAttachedToWindow sets it again below API 23
            // when hardware acceleration is on.
            SetLayerType(LayerType.Software, null);
        }

        void Init(Context context, IAttributeSet attrs, int defStyleAttr = 0, int defStyleRes = 0)
        {
            // With no attribute set, values come only from the style resource defStyleRes.
            using (var typedArray = attrs != null ? context.ObtainStyledAttributes(attrs, Resource.Styleable.SvgImageView, defStyleAttr, defStyleRes) : context.ObtainStyledAttributes(defStyleRes, Resource.Styleable.SvgImageView))
            {
                // The same attribute is read as a resource id and as a string; when the string is
                // not blank it takes priority in FinishInitInternal.
                svgRawResourceId = typedArray.GetResourceId(Resource.Styleable.SvgImageView_svg, 0);
                svg = typedArray.GetString(Resource.Styleable.SvgImageView_svg);
                // Fields are written directly, and the properties set below find no drawables yet,
                // so the single FinishInit at the end does the only load.
                colorMapping = typedArray.GetString(Resource.Styleable.SvgImageView_colorMapping);
                colorMappingSelected = typedArray.GetString(Resource.Styleable.SvgImageView_colorMappingSelected);
                colorMappingDisabled = typedArray.GetString(Resource.Styleable.SvgImageView_colorMappingDisabled);
                TraceEnabled = typedArray.GetBoolean(Resource.Styleable.SvgImageView_traceEnabled, false);
                IsLoadAsync = typedArray.GetBoolean(Resource.Styleable.SvgImageView_loadAsync, true);
                FillMode = (SvgFillMode)typedArray.GetInteger(Resource.Styleable.SvgImageView_fillMode, (int)SvgFillMode.None);
                AdjustViewBounds = typedArray.GetBoolean(Resource.Styleable.SvgImageView_android_adjustViewBounds, true);
                Gravity = (GravityFlags)typedArray.GetInt(Resource.Styleable.SvgImageView_android_gravity, (int)GravityFlags.Center);
                AutoMirrored = typedArray.GetBoolean(Resource.Styleable.SvgImageView_android_autoMirrored, false);
                // Recycle returns the typed array to the framework; the using block then disposes
                // the managed wrapper.
                typedArray.Recycle();
            }

            FinishInit(context);
        }

        /// <summary>
        /// Also passed to each logger.Trace call, and turns on the svgId overlay in OnDraw.
        /// </summary>
        bool traceEnabled;
        [Browsable(true)]
        public bool TraceEnabled
        {
            get => traceEnabled;
            set
            {
                traceEnabled = value;
                if (imageDrawable != null && imageDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)imageDrawable).TraceEnabled = value;
                if (ImageSelectedDrawable != null && ImageSelectedDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)ImageSelectedDrawable).TraceEnabled = value;
                if (ImageDisabledDrawable != null && ImageDisabledDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)ImageDisabledDrawable).TraceEnabled = value;
            }
        }

        /// <summary>
        /// Pushed to existing drawables and followed by a redraw, but bounds are not recomputed and
        /// no layout is requested, so ConfigureBounds and OnMeasure apply the new mode only on the
        /// next size change, load or measure.
        /// </summary>
        SvgFillMode fillMode;
        [Browsable(true)]
        public SvgFillMode FillMode
        {
            get => fillMode;
            set
            {
                fillMode = value;
                if (imageDrawable != null && imageDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)imageDrawable).FillMode = value;
                if (ImageSelectedDrawable != null && ImageSelectedDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)ImageSelectedDrawable).FillMode = value;
                if (ImageDisabledDrawable != null && ImageDisabledDrawable is SvgPictureDrawable)
                    ((SvgPictureDrawable)ImageDisabledDrawable).FillMode = value;
                PostInvalidate();
            }
        }

        /// <summary>
        /// Parsed by SvgColorMapperFactory.FromString in FinishInitInternal; per the error text the
        /// format is pairs such as FF000000=FFFF0000, old color on the left and new on the right,
        /// separated by ';'.
        /// </summary>
        string colorMapping;
        [Browsable(true)]
        public string ColorMapping
        {
            get => colorMapping;
            set
            {
                // Any change rebuilds all three drawables through FinishInit using the view's own
                // Context.
                colorMapping = value;
                FinishInit(Context);
            }
        }

        /// <summary>
        /// Mapping used to build ImageSelectedDrawable; when it is null or fails to parse, no
        /// selected variant is built and pressed or selected states show the main image.
        /// </summary>
        string colorMappingSelected;
        [Browsable(true)]
        public string ColorMappingSelected
        {
            get => colorMappingSelected;
            set
            {
                colorMappingSelected = value;
                FinishInit(Context);
            }
        }

        /// <summary>
        /// Mapping used to build ImageDisabledDrawable; when it is null or fails to parse, a
        /// disabled view draws the main image.
        /// </summary>
        string colorMappingDisabled;
        [Browsable(true)]
        public string ColorMappingDisabled
        {
            get => colorMappingDisabled;
            set
            {
                colorMappingDisabled = value;
                FinishInit(Context);
            }
        }

        /// <summary>
        /// Zero means no resource; FinishInit treats a zero id together with a blank svg as having
        /// no source at all.
        /// </summary>
        int svgRawResourceId;

        /// <summary>
        /// Passed to every SvgFactory call; setting it reloads all drawables.
        /// </summary>
        IMatrix viewportTransform;
        [Browsable(false)]
        public IMatrix ViewportTransform
        {
            get => viewportTransform;
            set
            {
                viewportTransform = value;
                FinishInit(Context);
            }
        }

        string svg;
        [Browsable(true)]
        public string Svg
        {
            get => svg;
            set
            {
                // Setting the string clears the resource id; setting null or whitespace therefore
                // empties the view.
                svg = value;
                svgRawResourceId = 0;
                FinishInit(Context);
            }
        }

        public Drawable ImageDrawable => imageDrawable;


        Drawable imageDrawable;

        /// <summary>
        /// Returns null when value is the drawable already shown (nothing changed); otherwise
        /// returns whether a relayout is needed. Old size 24x24 and new size 48x24 gives true,
        /// while an equal size gives false. After FinishInit has cleared the old drawable,
        /// DrawableWidth is -1, so any positive intrinsic size gives true when AdjustViewBounds is
        /// on.
        /// </summary>
        bool? SetImageDrawable(Drawable value)
        {
            if (imageDrawable != value)
            {
                var dw = DrawableWidth;
                var dh = DrawableHeight;
                UpdateDrawable(value);

                return AdjustViewBounds && value != null && (dw != DrawableWidth || dh != DrawableHeight);
            }
            return null;
        }

        /// <summary>
        /// Maps SetImageDrawable's result to work: null does nothing, true posts RequestLayout plus
        /// Invalidate to the UI thread, and false only posts a redraw.
        /// </summary>
        void InvalidateIfNeeded(bool? shouldRequestLayout, CancellationToken cancel)
        {
            logger.Trace(() => $"ImageDrawable should update. shouldRequestLayout:{shouldRequestLayout} cancelled:{cancel.IsCancellationRequested}");
            if (shouldRequestLayout != null && !cancel.IsCancellationRequested)
            {
                logger.Trace(() => $"ImageDrawable updated. shouldRequestLayout:{shouldRequestLayout} cancelled:{cancel.IsCancellationRequested}");
                if (!cancel.IsCancellationRequested)
                {
                    if (shouldRequestLayout == true)
                        Post(() =>
                        {
                            // Checked again inside the posted action, because a newer FinishInit
                            // may have cancelled this load before the action runs.
                            if (!cancel.IsCancellationRequested)
                            {
                                RequestLayout();
                                Invalidate();
                            }
                        });
                    else
                        PostInvalidate();
                }
            }
        }


        /// <summary>
        /// FinishInit disposes whatever drawable is held here before each reload, and the view uses
        /// it both for drawing and in VerifyDrawable.
        /// </summary>
        public Drawable ImageSelectedDrawable { get; set; }

        public Drawable ImageDisabledDrawable { get; set; }


        /// <summary>
        /// Each FinishInit cancels the previous token, so a background load that finishes after a
        /// newer request discards its result rather than replacing the newer drawables.
        /// </summary>
        CancellationTokenSource cancelSource = new CancellationTokenSource();
        /// <summary>
        /// Invoked by every setter that changes the source or its rendering inputs; the context is
        /// captured by the local loader, so the load uses the context passed in, not necessarily
        /// the view's own.
        /// </summary>
        void FinishInit(Context context)
        {
            logger.Trace(() => $"svg{svgId} FinishInit load from {(string.IsNullOrWhiteSpace(svg) ? $"resource {svgRawResourceId}" : $"string '{svg}'")}.", traceEnabled);
            
            cancelSource.Cancel();
            var cancel = (cancelSource = new CancellationTokenSource()).Token;

            // Each old drawable is taken out of its field before it is disposed, so the view no
            // longer points at a disposed object.
            var oldSelectedDrawable = ImageSelectedDrawable;
            if (oldSelectedDrawable != null)
            {
                ImageSelectedDrawable = null;
                oldSelectedDrawable.Dispose();
            }
            var oldDisabledDrawable = ImageDisabledDrawable;
            if (oldDisabledDrawable != null)
            {
                ImageDisabledDrawable = null;
                oldDisabledDrawable.Dispose();
            }
            var oldImageDrawable = imageDrawable;
            bool? setImageResult = null;
            if (oldImageDrawable != null)
            {
                // With value null this returns false, so a non-null setImageResult means an image
                // was actually cleared; old images are removed even if the new load later fails.
                setImageResult = SetImageDrawable(null);
                oldImageDrawable.Dispose();
            }

            // No source: only redraw, and only if something was cleared, so the old picture
            // disappears.
            if (string.IsNullOrWhiteSpace(svg) && svgRawResourceId == 0)
            {
                if (setImageResult != null)
                    Invalidate();
                return;
            }

            // In design mode loading always runs inline, so the image is there as soon as
            // FinishInit returns.
            if (IsLoadAsync && Site?.DesignMode != true)
                Task.Run(() => LoadDrawables());
            else
                LoadDrawables();

            // When async, the drawables are built on the worker thread; storing them, including
            // SetImageDrawable and UpdateDrawable, is posted back to the UI thread.
            void LoadDrawables()
            {
                var result = FinishInitInternal(context, cancel);
                // A null result that was not caused by cancellation means the source could not be
                // read; the error image is then tried with the normal factory first and with the
                // designer factory at the view's current size second.
                if (result == null && !cancel.IsCancellationRequested)
                {
                    Drawable errorImage = SvgFactory.GetDrawable(null, ErrorSvg, cancel, (ISvgColorMapper)null, fillMode, viewportTransform);
                    if (errorImage == null)
                        errorImage = SvgFactory.GetDrawableForDesigner(null, ErrorSvg, Width, Height, cancel, null, fillMode, viewportTransform);
                    // If both attempts fail, result stays null and the view stays empty.
                    if (errorImage != null)
                        result = Tuple.Create<Drawable, SvgPictureDrawable, SvgPictureDrawable>(errorImage, null, null);
                }

                if (result != null)
                {
                    if (Looper.MyLooper() == Looper.MainLooper)
                        ApplyResult();
                    else
                        Post(ApplyResult);
                }

                void ApplyResult()
                {
                    if (cancel.IsCancellationRequested)
                    {
                        result.Item1?.Dispose();
                        result.Item2?.Dispose();
                        result.Item3?.Dispose();
                        return;
                    }
                    // The variants are stored before the main drawable, because SetImageDrawable
                    // calls ConfigureBounds, which in the non-None fill modes also sets their
                    // bounds.
                    ImageDisabledDrawable = result.Item3;
                    ImageSelectedDrawable = result.Item2;
                    var shouldRequestLayout = SetImageDrawable(result.Item1);
                    UpdateLayoutDirection();
                    InvalidateIfNeeded(shouldRequestLayout, cancel);
                }
            }
        }

        /// <summary>
        /// Returns the main, selected and disabled drawables, or null when the main image cannot be
        /// built, any step throws, or the token is cancelled; a null return makes LoadDrawables
        /// show the error image.
        /// </summary>
        Tuple<Drawable, SvgPictureDrawable, SvgPictureDrawable> FinishInitInternal(Context context, CancellationToken cancel)
        {
            logger.Trace(() => $"svg{svgId} FinishInitInternal {svg} {svgRawResourceId}", traceEnabled);
            Drawable image;
            SvgPictureDrawable selectedImage = null;
            SvgPictureDrawable disabledImage = null;
            ISvgColorMapper colorMap = null;
            // A mapping that fails to parse is logged and treated as absent, so the main image
            // keeps its original colors.
            if (ColorMapping != null)
                try { colorMap = SvgColorMapperFactory.FromString(colorMapping); } catch { Log.Error(LogTag, $"svg{svgId} Invalid colorMapper. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {colorMapping}"); }

            ISvgColorMapper colorMapSelected = null;
            if (ColorMappingSelected != null)
                try { colorMapSelected = SvgColorMapperFactory.FromString(colorMappingSelected); } catch { Log.Error(LogTag, $"svg{svgId} Invalid colorMapperSelected. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {colorMappingSelected}"); }

            ISvgColorMapper colorMapDisabled = null;
            if (ColorMappingDisabled != null)
                try { colorMapDisabled = SvgColorMapperFactory.FromString(colorMappingDisabled); } catch { Log.Error(LogTag, $"svg{svgId} Invalid colorMappingDisabled. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {colorMappingDisabled}"); }
            try
            {
                // A non-blank string always wins over the resource id; the same choice is repeated
                // for each variant so all three come from one source.
                image = !string.IsNullOrWhiteSpace(svg)
                    ? SvgFactory.GetDrawable(context, svg, cancel, colorMap, FillMode, viewportTransform)
                    : SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMap, FillMode, viewportTransform);

                // The designer fallback is tried only for string sources and only in design mode,
                // sized to the view's current Width and Height.
                if (image == null && Site?.DesignMode == true && !string.IsNullOrWhiteSpace(svg) && !cancel.IsCancellationRequested)
                    image = SvgFactory.GetDrawableForDesigner(context, svg, Width, Height, cancel, colorMap, FillMode, viewportTransform);

                if (image == null || cancel.IsCancellationRequested)
                {
                    image?.Dispose();
                    return null;
                }

                // Only SvgPictureDrawable carries the trace flag and id; other drawable types are
                // used as they are.
                if (image is SvgPictureDrawable dSvg)
                {
                    dSvg.TraceEnabled = TraceEnabled;
                    dSvg.SvgId = svgId;
                }

                // A variant is built only when its mapper parsed; a null variant is not an error,
                // and the view then falls back to the main image for that state.
                if (colorMapSelected != null)
                {
                    selectedImage = !string.IsNullOrWhiteSpace(svg)
                        ? SvgFactory.GetDrawable(context, svg, cancel, colorMapSelected, FillMode, viewportTransform)
                        : SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMapSelected, FillMode, viewportTransform);
                    // Cancellation during a variant load discards the main image as well, so a
                    // partial set is never returned.
                    if (cancel.IsCancellationRequested)
                    {
                        image.Dispose();
                        selectedImage?.Dispose();
                        return null;
                    }
                    if (selectedImage != null)
                    {
                        selectedImage.TraceEnabled = TraceEnabled;
                        selectedImage.SvgId = svgId;
                    }
                }
                if (colorMapDisabled != null)
                {
                    disabledImage = !string.IsNullOrWhiteSpace(svg)
                        ? SvgFactory.GetDrawable(context, svg, cancel, colorMapDisabled, FillMode, viewportTransform)
                        : SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMapDisabled, FillMode, viewportTransform);
                    if (cancel.IsCancellationRequested)
                    {
                        image.Dispose();
                        selectedImage?.Dispose();
                        disabledImage?.Dispose();
                        return null;
                    }
                    if (disabledImage != null)
                    {
                        disabledImage.TraceEnabled = TraceEnabled;
                        disabledImage.SvgId = svgId;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogTag, $"svg{svgId} Exception parsing content of id={svgRawResourceId}, svg={svg}: {ex.Message}: {ex.StackTrace}");
                return null;
            }

            // Applied after the try block; image is non-null here because the null case returned
            // above.
            image.AutoMirrored = AutoMirrored;
            if (selectedImage != null) selectedImage.AutoMirrored = AutoMirrored;
            if (disabledImage != null) disabledImage.AutoMirrored = AutoMirrored;

            return Tuple.Create(image, selectedImage, disabledImage);
        }

        /// <summary>
        /// Marks all three drawables as owned by this view, so the framework accepts their
        /// invalidate and schedule callbacks.
        /// </summary>
        protected override bool VerifyDrawable(Drawable who) =>
            imageDrawable == who || ImageSelectedDrawable == who || ImageDisabledDrawable == who || base.VerifyDrawable(who);

        /// <summary>
        /// PostInvalidate may be called off the UI thread, which also covers drawables created and
        /// invalidated on the loading task.
        /// </summary>
        public override void InvalidateDrawable(Drawable drawable)
        {
            if (imageDrawable == drawable || ImageSelectedDrawable == drawable || ImageDisabledDrawable == drawable)
                PostInvalidate();
            else
                base.InvalidateDrawable(drawable);
        }


        /// <summary>
        /// Swaps the main drawable: the old one loses its callback and scheduled work, and the new
        /// one is wired to this view and given the current drawable state.
        /// </summary>
        void UpdateDrawable(Drawable d)
        {
            if (imageDrawable != null)
            {
                imageDrawable.SetCallback(null);
                UnscheduleDrawable(imageDrawable);
            }

            if (d != null)
            {
                d.SetCallback(this);
                if (d.IsStateful)
                    d.SetState(GetDrawableState());
                // The intrinsic size is read before the field is assigned, and ConfigureBounds
                // runs after it, because ConfigureBounds returns immediately while imageDrawable
                // is null.
                DrawableWidth = d.IntrinsicWidth;
                DrawableHeight = d.IntrinsicHeight;
                imageDrawable = d;
                // Does nothing until the view has a non-zero size; OnSizeChanged repeats it later.
                ConfigureBounds(Width, Height);
            }
            else
            {
                imageDrawable = null;
                DrawableWidth = DrawableHeight = -1;
            }
        }

        /// <summary>
        /// Sizes the view from the drawable's intrinsic size, its aspect ratio, the padding and
        /// FillMode; when there is no usable drawable, the view always measures 0x0.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthSpecMode = MeasureSpec.GetMode(widthMeasureSpec);
            var widthSpecSize = MeasureSpec.GetSize(widthMeasureSpec);
            var heightSpecMode = MeasureSpec.GetMode(heightMeasureSpec);
            var heightSpecSize = MeasureSpec.GetSize(heightMeasureSpec);
            logger.Trace(() => $"svg{svgId} widthSpecMode:{widthSpecMode} widthSpecSize:{widthSpecSize} heightSpecMode:{heightSpecMode} heightSpecSize:{heightSpecSize} fillMode:{fillMode} DrawableWidth:{DrawableWidth} DrawableHeight:{DrawableHeight}", traceEnabled);

            var finalSize = new Size();

            void SetSize(int w, int h)
            {
                finalSize.Width = w;
                finalSize.Height = h;
            }

            // The intrinsic sizes are ints, so comparing them with float.Epsilon amounts to
            // requiring values above zero.
            if (imageDrawable != null && DrawableWidth > float.Epsilon && DrawableHeight > float.Epsilon)
            {
                // A constraining spec of size 0 also leaves the result at 0x0, even when the mode
                // is Exactly.
                if (widthSpecSize > 0 || widthSpecMode == MeasureSpecMode.Unspecified)
                {
                    if (heightSpecSize > 0 || heightSpecMode == MeasureSpecMode.Unspecified)
                    {
                        if (widthSpecMode == MeasureSpecMode.Exactly && heightSpecMode == MeasureSpecMode.Exactly)
                        {
                            /*
                            * If exact - always use
                            */
                            SetSize(widthSpecSize, heightSpecSize);
                        }
                        else
                        {
                            // Padding is added back after scaling, so aspect-derived sizes apply
                            // only to the content area.
                            int paddingWidth = PaddingStart + PaddingEnd;
                            int paddingHeight = PaddingTop + PaddingBottom;
                            // A 200x100 image gives an aspect of 2.
                            var aspect = (float)DrawableWidth / (float)DrawableHeight;
                            if (widthSpecMode == MeasureSpecMode.Unspecified && heightSpecMode == MeasureSpecMode.Unspecified)
                            {
                                /*
                                * If no limits - use image size
                                */
                                var image = new Size(Math.Max(widthSpecSize, DrawableWidth), Math.Max(heightSpecSize, DrawableHeight));
                                // Both unspecified: take the intrinsic size plus padding, or the
                                // spec hint if it is larger. For a 200x100 image with 10 px
                                // padding on every side and spec sizes 0, this gives 220x120.
                                SetSize(Math.Max(widthSpecSize, DrawableWidth + paddingWidth), Math.Max(heightSpecSize, DrawableHeight + paddingHeight));
                                if (fillMode != SvgFillMode.Stretch)
                                {
                                    // Outside Stretch the height is then rederived from the width;
                                    // for the example, ceil(200 / 2) + 20 keeps it at 120.
                                    if (finalSize.Width == 0)
                                        finalSize.Width = (int)Math.Ceiling(image.Height * aspect) + paddingWidth;
                                    else
                                        finalSize.Height = (int)Math.Ceiling(image.Width / aspect) + paddingHeight;
                                }
                            }
                            else if (heightSpecMode == MeasureSpecMode.Unspecified)
                            {
                                /*
                                * If width restricted for image scale but not height - use width for base and calculated height
                                */
                                if (fillMode == SvgFillMode.None)
                                {
                                    // Width constrained, height free: the height follows the
                                    // aspect. For widthSpec 300, no padding and aspect 2, the view
                                    // becomes 300x150; other fill modes keep the intrinsic height.
                                    SetSize(widthSpecSize, (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingWidth) / aspect) + paddingHeight);
                                }
                                else
                                    SetSize(widthSpecSize, Math.Max(heightSpecSize, DrawableHeight + paddingHeight));
                            }
                            else if (widthSpecMode == MeasureSpecMode.Unspecified)
                            {
                                /*
                                * If height restricted for image scale but not width - use height for base and calculated width
                                */
                                if (fillMode == SvgFillMode.None)
                                    SetSize((int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingHeight) * aspect) + paddingWidth, heightSpecSize);
                                else
                                    SetSize(Math.Max(widthSpecSize, DrawableWidth + paddingWidth), heightSpecSize);
                            }
                            else if (fillMode == SvgFillMode.Stretch)
                            {
                                /*
                                 * If stretch of exact fails we first time with resulting svg bounds should use exact set
                                 */
                                SetSize(widthSpecSize, heightSpecSize);
                            }
                            else if (widthSpecMode == MeasureSpecMode.Exactly)
                            {
                                // Width exact, height at most: the height follows the aspect and
                                // is capped. widthSpec 300, height limit 100 and aspect 2 give
                                // 150, capped to 300x100.
                                var height = (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingWidth) / aspect) + paddingHeight;
                                SetSize(widthSpecSize, Math.Min(height, heightSpecSize));
                            }
                            else if (heightSpecMode == MeasureSpecMode.Exactly)
                            {
                                // Height exact, width at most: the width follows the aspect and is
                                // capped by the width limit.
                                var width = (int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingHeight) * aspect) + paddingWidth;
                                SetSize(Math.Min(width, widthSpecSize), heightSpecSize);
                            }
                            else
                            {
                                // Both AtMost: Scale receives the intrinsic size and the space
                                // inside the padding and updates both by reference according to
                                // FillMode; the padding is then added back and each side capped by
                                // its limit.
                                double newWidth = DrawableWidth;
                                double newHeight = DrawableHeight;
                                DimensionExtensions.Scale(ref newWidth, ref newHeight, Math.Max(0, widthSpecSize - paddingWidth), Math.Max(0, heightSpecSize - paddingHeight), FillMode);
                                SetSize(Math.Min(widthSpecSize, paddingWidth + (int)Math.Ceiling(newWidth)), Math.Min(heightSpecSize, paddingHeight + (int)Math.Ceiling(newHeight)));
                            }
                        }
                    }
                }
            }

            logger.Trace(() => $"svg{svgId} MeasuredDimension : w={finalSize.Width}, h={finalSize.Height}", traceEnabled);
            SetMeasuredDimension(finalSize.Width, finalSize.Height);

            // Repeated after every measure, since UpdateLayoutDirection returns early while the
            // direction is unresolved and earlier calls may have done nothing.
            UpdateLayoutDirection();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            logger.Trace(() => $"svg{svgId} SvgImageView OnSizeChanged {w} x {h}", traceEnabled);
            // Bounds depend on the view size, so they are recomputed whenever it changes.
            ConfigureBounds(w, h);
        }

        /// <summary>
        /// Positions the main drawable inside the padding: with FillMode None it scales the
        /// drawable and applies Gravity; with any other mode all three drawables get the padded
        /// box.
        /// </summary>
        void ConfigureBounds(int w, int h)
        {
            if (imageDrawable == null || w == 0 || h == 0)
                return;
            var vwidth = w - PaddingStart - PaddingEnd;
            var vheight = h - PaddingTop - PaddingBottom;
            // In left-to-right layout the start padding is on the left; in any other direction the
            // end padding is used as the left offset.
            var leftPadding = LayoutDirection == LayoutDirection.Ltr ? PaddingStart : PaddingEnd;

            if (fillMode == SvgFillMode.None)
            {
                Double width = DrawableWidth;
                Double height = DrawableHeight;
                // Scale updates width and height by reference to fit the inner box under fillMode.
                DimensionExtensions.Scale(ref width, ref height, vwidth, vheight, fillMode);
                int gl;

                // gl is the horizontal offset within the padded box: half the free width in the
                // first branch, all of it in the second, and none otherwise. With vwidth 300 and a
                // scaled width of 200, that is 50 or 100.
                if ((Gravity & GravityFlags.HorizontalGravityMask) == GravityFlags.CenterHorizontal)
                    gl = (int)Math.Round((vwidth - width) / 2);
                else if ((Gravity & GravityFlags.RelativeHorizontalGravityMask) == GravityFlags.Right || (Gravity.HasFlag(GravityFlags.End) && LayoutDirection == LayoutDirection.Ltr) || (Gravity.HasFlag(GravityFlags.Start) && LayoutDirection == LayoutDirection.Rtl))
                    gl = (int)Math.Round(vwidth - width);
                else
                    gl = 0;
                int gt;

                // gt works the same way vertically: half the free height, all of it, or none.
                if ((Gravity & GravityFlags.VerticalGravityMask) == GravityFlags.CenterVertical)
                    gt = (int)Math.Round((vheight - height) / 2);
                else if (Gravity.HasFlag(GravityFlags.Bottom))
                    gt = (int)Math.Round(vheight - height);
                else
                    gt = 0;

                // SetBounds takes left, top, right and bottom, so right and bottom are the offset
                // plus the scaled size, rounded.
                imageDrawable.SetBounds(leftPadding + gl, PaddingTop + gt, (int)Math.Round(leftPadding + gl + width), (int)Math.Round(PaddingTop + gt + height));
            }
            else
            {
                // All three drawables get the same bounds in this branch, so switching state in
                // OnDraw does not move the picture.
                imageDrawable.SetBounds(leftPadding, PaddingTop, leftPadding + vwidth, PaddingTop + vheight);
                ImageSelectedDrawable?.SetBounds(leftPadding, PaddingTop, leftPadding + vwidth, PaddingTop + vheight);
                ImageDisabledDrawable?.SetBounds(leftPadding, PaddingTop, leftPadding + vwidth, PaddingTop + vheight);
            }
            logger.Trace(() => $"svg{svgId} ConfigureBounds {vwidth}x{vheight}", traceEnabled);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Below API 23, a hardware-accelerated window gets the software layer again when the
            // view is attached.
            if (IsHardwareAccelerated && (int)Build.VERSION.SdkInt < 23)
            {
                SetLayerType(LayerType.Software, null);
            }

            UpdateLayoutDirection();
        }

        /// <summary>
        /// Draws the drawable that matches the current state, and in trace mode overlays svgId as
        /// text.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            logger.Trace(() => $"svg{svgId} OnDraw", traceEnabled);
            // Disabled wins when that variant exists; otherwise the selected variant is used when
            // pressed (with highlighting on) or selected (with selection on); otherwise the main
            // image. A disabled, pressed view with no disabled variant but with a selected variant
            // therefore draws the selected variant.
            var d = ImageDisabledDrawable != null && !Enabled ? ImageDisabledDrawable : (ImageSelectedDrawable != null &&
                ((Pressed && IsHighlightOnPressedEnabled) || (Selected && IsSelectionEnabled)) ? ImageSelectedDrawable : imageDrawable);
            logger.Trace(() => $"svg{svgId} Draw bounds:{d?.Bounds.Width()}x{d?.Bounds.Height()}, view size:{Width}x{Height}, {DrawableWidth}x{DrawableHeight} {svg} {svgRawResourceId}", traceEnabled);
            canvas.DrawColor(Color.Transparent);
            // Skipped while the intrinsic size is not positive, for example while loading (0) or
            // after a clear (-1).
            if (DrawableWidth > 0 && DrawableHeight > 0)
                d?.Draw(canvas);
            if (TraceEnabled)
            {
                string text = $"{svgId}";
                var tpaint = new TextPaint()
                {
                    Color = Color.Wheat,
                    TextSize = 24,
                    StrokeWidth = 4,
                };
                // Layout width is the whole canvas width, so the id text does not wrap.
                var staticLayout = new StaticLayout(text, tpaint, canvas.Width, Layout.Alignment.AlignNormal, 1, 0, false);
                // Save and Restore wrap the translate, so the offset of 10 px right and 20 px down
                // from the clip's top-left corner affects only the overlay text.
                canvas.Save();

                Rect clipBounds = new Rect();
                canvas.GetClipBounds(clipBounds);

                canvas.Translate(clipBounds.Left + 10, clipBounds.Top + 20);
                staticLayout.Draw(canvas);
                canvas.Restore();
            }
        }

        /// <summary>
        /// Returning -1 tells layouts that this view has no text baseline to align on.
        /// </summary>
        public override int Baseline => -1;

        public override bool Pressed
        {
            get => base.Pressed;
            set
            {
                // Redraws only on a real change, because OnDraw picks the drawable from Pressed.
                if (Pressed != value)
                {
                    logger.Trace(() => $"svg{svgId} Pressed {value}", traceEnabled);
                    base.Pressed = value;
                    PostInvalidate();
                }
            }
        }

        public override bool Activated
        {
            get => base.Activated;
            set
            {
                // Always redraws, although OnDraw does not read Activated.
                base.Activated = value;
                PostInvalidate();
            }
        }

        public override bool Selected
        {
            get => base.Selected;
            set
            {
                // Like Pressed, a change only needs a redraw, since OnDraw reads Selected when
                // choosing the drawable.
                if (Selected != value)
                {
                    logger.Trace(() => $"svg{svgId} Selected {value}", traceEnabled);
                    base.Selected = value;
                    PostInvalidate();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling first makes a load still running discard its result instead of
                // touching a disposed view.
                cancelSource.Cancel();
                Disposed?.Invoke(this, EventArgs.Empty);
            }
            base.Dispose(disposing);
        }
    }
}
