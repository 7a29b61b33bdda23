/*
 * Manages the drawing annotations that a user adds on top of a chart: which tool, colour and size
 * are active, the live list of drawn annotations with undo and redo, and the list of saved
 * annotations for each chart language. InitializeAsync loads tool preferences and per-language
 * option lists into caches, and ChartSelected makes one language current. Commands bound from the
 * view then select, create, save, rename, duplicate, delete, sync and refresh annotations through
 * IAnnotationService. Each path that switches annotation first calls SaveIfNeededAsync, and then
 * clears the undo history so the loaded drawing becomes the new baseline. Changes are announced to
 * other view models through AnnotationUpdatedMessage, and this view model reacts to the same
 * message and to AnnotationsSyncedMessage.
 */
using ChartBuilder.Core.Annotations;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ChartBuilderApp = ChartBuilder.Core.App;

namespace ChartBuilder.XForms.ViewModels
{
	public class AnnotationsViewModel : FormsViewModel, IAnnotationsViewModel
	{
		private readonly IAnnotationService _annotationService;
		private readonly IAnnotationsPreferencesService _annotationsPreferencesService;
		private readonly IUserNotifier _userNotifier;
		private readonly IUserNotificationFlagService _userNotificationFlagService;
		/// <summary>
		/// Loaded once per instance by InitializeAsync and null before that. SavePreferencesAsync
		/// writes the current tool state back into this same object before saving it.
		/// </summary>
		private AnnotationsPreferences _preferences;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IDictionary<DrawingTool, AnnotationColorOption> _toolColorsValue;
		/// <summary>
		/// Holds the last colour chosen for each tool. Tools whose saved colour is None get no
		/// entry, so every lookup checks ContainsKey first.
		/// </summary>
		private IDictionary<DrawingTool, AnnotationColorOption> _toolColors
		{
			get => _toolColorsValue;
			set
			{
				if (Equals(_toolColorsValue, value))
				{
					return;
				}

				_toolColorsValue = value;
				RaisePropertyChanged();
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IDictionary<DrawingTool, int> _toolSizesValue;
		/// <summary>
		/// After InitializeAsync this holds one entry per DrawingTool value: the font size for
		/// TextEntry and the stroke width for every other tool.
		/// </summary>
		private IDictionary<DrawingTool, int> _toolSizes
		{
			get => _toolSizesValue;
			set
			{
				if (Equals(_toolSizesValue, value))
				{
					return;
				}

				_toolSizesValue = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Each entry is a snapshot of cloned annotations, so later edits to the live objects
		/// cannot change the history. The redo stack below is built the same way.
		/// </summary>
		private readonly Stack<ObservableCollection<Annotation>> _undoAnnotations = new Stack<ObservableCollection<Annotation>>();
		private readonly Stack<ObservableCollection<Annotation>> _redoAnnotations = new Stack<ObservableCollection<Annotation>>();
		/// <summary>
		/// Undo, redo and SetAnnotations replace this reference instead of copying into it, so
		/// Annotations can return a different collection after those calls.
		/// </summary>
		private ObservableCollection<Annotation> _annotations;
		/// <summary>
		/// Keyed by ChartLanguageID and filled by InitializeAsync and by refreshes, so switching
		/// back to a chart reuses its option list without calling the service.
		/// </summary>
		private IDictionary<int, AnnotationOptions> _chartAnnotationOptions { get; } = new Dictionary<int, AnnotationOptions>();
		/// <summary>
		/// Keyed by ChartLanguageID and filled only when a list fetch succeeds, so every add,
		/// rename and remove below checks ContainsKey before touching it.
		/// </summary>
		private IDictionary<int, List<AnnotationListItem>> _cloudAnnotations { get; } = new ConcurrentDictionary<int, List<AnnotationListItem>>();
		/// <summary>
		/// Stays false while InitializeAsync is loading, and OpenToolbarAsync ignores requests
		/// during that time.
		/// </summary>
		private bool _initialized;
		/// <summary>
		/// Kept from InitializeAsync and passed on when SelectAnnotationAsync fetches the chosen
		/// annotation.
		/// </summary>
		private bool _checkInternetConnection;
		private ChartContentType _chartType;
		/// <summary>
		/// Copied from the cached options of the current chart. When it is true, opening the
		/// toolbar shows the duplicate-sections warning.
		/// </summary>
		private bool _hasDuplicateSections;

		/// <summary>
		/// True only while SelectTool runs, so OnStrokeWidthPercentChanged ignores the percent
		/// updates that a tool switch causes.
		/// </summary>
		private bool _selectingTool;

		/// <summary>
		/// Set for the duration of DeleteAnnotationAsync. SaveChangesAsync compares its ID so that
		/// it does not write results back for an annotation that is being deleted.
		/// </summary>
		private AnnotationOptionViewModel _annotationBeingDeleted;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isAnnotationToolSettingsShowing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<AnnotationOptionViewModel> _annotationOptions;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isAnnotationSelectionShowing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isToolbarOpen;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isEditing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isOfflineChangesMessageShowing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isCreatingNew;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isSavingAsNewToCloud;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AnnotationOptionViewModel _selectedAnnotationOption;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DrawingTool? _selectedTool;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DrawingToolOption _selectedToolOption;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DrawingTool _lastSelectedTool;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Color _selectedColor;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _textSize;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _strokeWidth;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _strokeWidthPercent;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _sizeSliderEnabled;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _paintSurfaceLogicTrigger;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _isRefreshingAnnotations;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _contentID;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _chartLanguageID;

		/// <summary>
		/// These bounds are also the last two arguments of the TextEntry option built in the
		/// constructor.
		/// </summary>
		public static double MIN_TEXT_TOOL_SIZE { get; } = 12;
		public static double MAX_TEXT_TOOL_SIZE { get; } = 24;

		/// <summary>
		/// Static with a single permit, so InitializeAsync calls from every instance run one at a
		/// time.
		/// </summary>
		private static readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Static and shared by all instances. It supplies the ID and the title suffix of unsaved
		/// drafts, and it goes up by one after each successful create.
		/// </summary>
		private static int TEMPID { get; set; } = 1;
		/// <summary>
		/// The None option carries this ID. Selecting it clears the drawing instead of fetching
		/// anything.
		/// </summary>
		public static int NONE_ANNOTATION_OPTION_ID { get; } = 0;

		public event Action PopupOpenRequested;
		public event Action PopupCloseRequested;

		public AnnotationsViewModel(
			IAnnotationService annotationService,
			IAnnotationsPreferencesService annotationsPreferencesService,
			IUserNotifier userNotifier,
			IUserNotificationFlagService userNotificationFlagService)
		{
			_annotationService = annotationService;
			_annotationsPreferencesService = annotationsPreferencesService;
			_userNotifier = userNotifier;
			_userNotificationFlagService = userNotificationFlagService;

			// The async commands wrap their task in a lambda, so an exception from one of these
			// tasks is not returned to the command caller.
			OpenToolbarCommand = new RelayCommand(async () => await OpenToolbarAsync());
			SelectToolCommand = new RelayCommand<ISelectableOption<DrawingTool>>(SelectTool);
			SelectColorCommand = new RelayCommand<AnnotationColorOption>(SelectColor);
			UndoCommand = new RelayCommand(UndoAnnotation);
			RedoCommand = new RelayCommand(RedoAnnotation);
			ClearCommand = new RelayCommand(ClearAnnotationsWithUndo);
			OpenAnnotationToolSettingsCommand = new RelayCommand(OpenAnnotationToolSettings);
			OpenAnnotationSelectionCommand = new RelayCommand(OpenAnnotationSelection);
			CloseAnnotationSelectionCommand = new RelayCommand(CloseAnnotationSelection);
			ToggleEditAnnotationsCommand = new RelayCommand(ToggleEditAnnotations);
			CreateAnnotationCommand = new RelayCommand(async () => await SaveAndCreateAnnotationAsync(true));
			SaveAsNewCommand = new RelayCommand(async () => await SaveAsNewAsync());
			DuplicateCommand = new RelayCommand<AnnotationOptionViewModel>(async a => await DuplicateAsync(a));
			FinishEditingCommand = new RelayCommand(async () => await FinishEditingAsync());
			EditNameCommand = new RelayCommand<AnnotationOptionViewModel>(async a => await EditNameAsync(a));
			SelectAnnotationCommand = new RelayCommand<AnnotationOptionViewModel>(async a => await SaveAndSelectAnnotationAsync(a));
			DeleteAnnotationCommand = new RelayCommand<AnnotationOptionViewModel>(async a => await DeleteAnnotationAsync(a));
			SyncCommand = new RelayCommand<AnnotationOptionViewModel>(async a => await Sync(a));
			RefreshAnnotationsCommand = new RelayCommand<bool>(async x => await RefreshAnnotationsAsync(x));
			StrokeWidthPercentChangeCompletedCommand = new RelayCommand(StrokeWidthPercentChangeCompleted);

			// The Pen starts out marked as selected. SelectTool casts each option back to
			// DrawingToolOption, so every entry here must be of that type.
			Tools = new[]
			{
				new DrawingToolOption(DrawingTool.Pen, "pen.svg", 12, 1, 8, isSelected: true),
				new DrawingToolOption(DrawingTool.Highlighter, "highlighter.svg", 14, 2, 22),
				new DrawingToolOption(DrawingTool.TextEntry, "textEntry.svg", 16, (int)MIN_TEXT_TOOL_SIZE, (int)MAX_TEXT_TOOL_SIZE),
				new DrawingToolOption(DrawingTool.Eraser, "eraser.svg", 14, 30, 70)
			};

			// One option for each AnnotationColor except None. Every real colour therefore matches
			// exactly one entry, which the Single lookups in InitializeAsync depend on.
			Colors = Enum.GetValues(typeof(AnnotationColor)).Cast<AnnotationColor>()
				.Where(c => c != AnnotationColor.None).Select(c => new AnnotationColorOption(c.ToFormsColor(), c)).ToList();

			_annotations = new ObservableCollection<Annotation>();
		}

		#region State

		public bool IsAnnotationToolSettingsShowing
		{
			get => _isAnnotationToolSettingsShowing;
			set
			{
				if (_isAnnotationToolSettingsShowing == value) return;
				_isAnnotationToolSettingsShowing = value;
				RaisePropertyChanged();
			}
		}

		public ObservableCollection<AnnotationOptionViewModel> AnnotationOptions
		{
			get => _annotationOptions;
			set
			{
				if (Equals(_annotationOptions, value))
				{
					return;
				}

				_annotationOptions = value;
				// ShowAnnotationSelection is computed from this list, so it is notified together
				// with the list.
				RaisePropertyChanged(nameof(ShowAnnotationSelection));
				RaisePropertyChanged();
			}
		}

		public IEnumerable<ISelectableOption<DrawingTool>> Tools { get; }
		public IEnumerable<AnnotationColorOption> Colors { get; }
		/// <summary>
		/// Needs more than one entry because every list built here starts with the None option. A
		/// list holding only None hides the selection control.
		/// </summary>
		public bool ShowAnnotationSelection => AnnotationOptions != null && AnnotationOptions.Count > 1;

		public bool IsAnnotationSelectionShowing
		{
			get => _isAnnotationSelectionShowing;
			set
			{
				if (_isAnnotationSelectionShowing == value) return;
				_isAnnotationSelectionShowing = value;
				RaisePropertyChanged();
			}
		}

		public bool IsToolbarOpen
		{
			get => _isToolbarOpen;
			private set
			{
				if (_isToolbarOpen == value)
				{
					return;
				}

				_isToolbarOpen = value;

				// IsAnnotating depends on this flag, so it is notified too.
				RaisePropertyChanged(nameof(IsAnnotating));
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Tapping the selected tool a second time sets SelectedTool to null, which turns this off
		/// while the toolbar stays open.
		/// </summary>
		public bool IsAnnotating => IsToolbarOpen && SelectedTool != null;
		public bool IsEditing
		{
			get => _isEditing;
			set
			{
				if (_isEditing == value) return;
				_isEditing = value;
				RaisePropertyChanged();
			}
		}

		public bool IsOfflineChangesMessageShowing
		{
			get => _isOfflineChangesMessageShowing;
			set
			{
				if (_isOfflineChangesMessageShowing == value) return;
				_isOfflineChangesMessageShowing = value;
				RaisePropertyChanged();
			}
		}

		public bool IsCreatingNew
		{
			get => _isCreatingNew;
			private set
			{
				if (_isCreatingNew == value)
				{
					return;
				}

				_isCreatingNew = value;
				RaisePropertyChanged();
			}
		}

		public bool IsSavingAsNewToCloud
		{
			get => _isSavingAsNewToCloud;
			private set
			{
				if (_isSavingAsNewToCloud == value)
				{
					return;
				}

				_isSavingAsNewToCloud = value;
				RaisePropertyChanged();
			}
		}

		public AnnotationOptionViewModel SelectedAnnotationOption
		{
			get => _selectedAnnotationOption;
			private set
			{
				if (Equals(_selectedAnnotationOption, value))
				{
					return;
				}

				_selectedAnnotationOption = value;
				RaisePropertyChanged();
			}
		}

		public DrawingTool? SelectedTool
		{
			get => _selectedTool;
			set
			{
				if (_selectedTool == value)
				{
					return;
				}

				_selectedTool = value;

				RaisePropertyChanged(nameof(IsAnnotating));
				RaisePropertyChanged();
			}
		}

		public DrawingToolOption SelectedToolOption
		{
			get => _selectedToolOption;
			private set
			{
				if (Equals(_selectedToolOption, value))
				{
					return;
				}

				_selectedToolOption = value;
				RaisePropertyChanged();
			}
		}

		public DrawingTool LastSelectedTool
		{
			get => _lastSelectedTool;
			set
			{
				if (_lastSelectedTool == value)
				{
					return;
				}

				_lastSelectedTool = value;

				// ShowTextSize follows LastSelectedTool and not SelectedTool, so the text-size
				// control stays visible after TextEntry is tapped off.
				RaisePropertyChanged(nameof(ShowTextSize));
				RaisePropertyChanged();
			}
		}

		public Color SelectedColor
		{
			get => _selectedColor;
			set
			{
				if (_selectedColor == value)
				{
					return;
				}

				_selectedColor = value;
				RaisePropertyChanged();
			}
		}

		public int TextSize
		{
			get => _textSize;
			set
			{
				if (_textSize == value)
				{
					return;
				}

				_textSize = value;

				// OnTextSizeChanged stores the new size in _toolSizes before this property's own
				// notification is raised.
				RaisePropertyChanged(nameof(ScaledTextFontSize));
				OnTextSizeChanged();
				RaisePropertyChanged();
			}
		}

		public int StrokeWidth
		{
			get => _strokeWidth;
			set
			{
				if (_strokeWidth == value)
				{
					return;
				}

				_strokeWidth = value;
				RaisePropertyChanged();
			}
		}

		public double StrokeWidthPercent
		{
			get => _strokeWidthPercent;
			set
			{
				if (_strokeWidthPercent == value)
				{
					return;
				}

				_strokeWidthPercent = value;
				// OnStrokeWidthPercentChanged turns the slider fraction back into an integer
				// StrokeWidth before the percent change is announced.
				OnStrokeWidthPercentChanged();
				RaisePropertyChanged();
			}
		}

		public bool ShowTextSize => LastSelectedTool == DrawingTool.TextEntry;
		public bool SizeSliderEnabled
		{
			get => _sizeSliderEnabled;
			private set
			{
				if (_sizeSliderEnabled == value)
				{
					return;
				}

				_sizeSliderEnabled = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Example: a TextSize of 16 with a ChartScale of 1.5 and a ChartFontScale of 1 gives 16 ×
		/// 1.5 × 1 = 24.
		/// </summary>
		public double ScaledTextFontSize => TextSize * FormsApp.ChartCustomizations.ChartScale * FormsApp.ChartCustomizations.ChartFontScale;

		public bool IsRefreshingAnnotations
		{
			get => _isRefreshingAnnotations;
			private set
			{
				if (_isRefreshingAnnotations == value)
				{
					return;
				}

				_isRefreshingAnnotations = value;
				RaisePropertyChanged();
			}
		}

		#endregion State

		#region Commands

		public ICommand OpenToolbarCommand { get; }
		public ICommand SelectToolCommand { get; }
		public ICommand SelectColorCommand { get; }
		public ICommand UndoCommand { get; }
		public ICommand RedoCommand { get; }
		public ICommand ClearCommand { get; }
		public ICommand OpenAnnotationToolSettingsCommand { get; }
		public ICommand OpenAnnotationSelectionCommand { get; }
		public ICommand CloseAnnotationSelectionCommand { get; }
		public ICommand ToggleEditAnnotationsCommand { get; }
		public ICommand CreateAnnotationCommand { get; }
		public ICommand SaveAsNewCommand { get; }
		public ICommand DuplicateCommand { get; }
		public ICommand FinishEditingCommand { get; }
		public ICommand EditNameCommand { get; }
		public ICommand SelectAnnotationCommand { get; }
		public ICommand DeleteAnnotationCommand { get; }
		public ICommand SyncCommand { get; }
		public ICommand RefreshAnnotationsCommand { get; }
		public ICommand StrokeWidthPercentChangeCompletedCommand { get; }

		/// <summary>
		/// Flipped instead of set, so every SetAnnotations or ClearAnnotations call raises a change
		/// notification that a bound view can react to.
		/// </summary>
		public bool PaintSurfaceLogicTrigger
		{
			get => _paintSurfaceLogicTrigger;
			set
			{
				if (_paintSurfaceLogicTrigger == value) return;
				_paintSurfaceLogicTrigger = value;
				RaisePropertyChanged();
			}
		}

		#endregion Commands

		/// <summary>
		/// SaveIfNeededAsync treats a non-empty undo stack as unsaved edits, because the history is
		/// cleared each time an annotation is loaded or selected.
		/// </summary>
		public bool CanRedoAnnotations => _redoAnnotations.Count > 0;
		public bool CanUndoAnnotations => _undoAnnotations.Count > 0;
		public IEnumerable<Annotation> Annotations => _annotations;
		public int ContentID
		{
			get => _contentID;
			set
			{
				if (_contentID == value) return;
				_contentID = value;
				RaisePropertyChanged();
			}
		}
		public int ChartLanguageID
		{
			get => _chartLanguageID;
			set
			{
				if (_chartLanguageID == value) return;
				_chartLanguageID = value;
				RaisePropertyChanged();
			}
		}

		public override void RegisterEvents()
		{
			base.RegisterEvents();
			// Registered with AnnotationsViewModelToken, so only messages sent with that token
			// reach this handler.
			ChartBuilderApp.Messenger.Register<AnnotationUpdatedMessage>(this, AnnotationUpdatedMessage.AnnotationsViewModelToken,
				HandleAnnotationUpdatedMessage);
			ChartBuilderApp.Messenger.Register<AnnotationsSyncedMessage>(this, HandleAnnotationsSyncedMessage);
		}

		public override void UnregisterEvents()
		{
			ChartBuilderApp.Messenger.Unregister<AnnotationUpdatedMessage>(this, HandleAnnotationUpdatedMessage);
			ChartBuilderApp.Messenger.Unregister<AnnotationsSyncedMessage>(this, HandleAnnotationsSyncedMessage);
			base.UnregisterEvents();
		}

		/// <summary>
		/// Holds the static mutex for the whole load. It loads preferences once, fetches the option
		/// list for each chart language not yet cached, and selects the chart right away when
		/// exactly one chart is passed.
		/// </summary>
		public async Task InitializeAsync(bool checkInternetConnection, params Chart[] charts)
		{
			await _mutex.WaitAsync().ConfigureAwait(false);

			_checkInternetConnection = checkInternetConnection;
			try
			{
				// Preferences and tool state are read only on the first call. Later calls only add
				// charts that are missing from the cache.
				if (_preferences == null)
				{
					_preferences = await _annotationsPreferencesService.GetAsync();
					_toolColors = new Dictionary<DrawingTool, AnnotationColorOption>();
					_toolSizes = new Dictionary<DrawingTool, int>();
					// Reads the saved colour and size for every DrawingTool value. A None colour
					// leaves that tool out of _toolColors.
					foreach (DrawingTool tool in Enum.GetValues(typeof(DrawingTool)))
					{
						(AnnotationColor color, int size) = _preferences.ToolPreferences[tool];
						_toolSizes.Add(tool, size);
						if (color != AnnotationColor.None)
						{
							_toolColors.Add(tool, Colors.Single(x => x.Color == color));
						}
					}

					// SelectTool deselects a tool that is already selected, so SelectedTool is
					// cleared first to make sure the preferred tool ends up selected.
					SelectedTool = null;
					SelectTool(Tools.Single(t => t.Value == _preferences.SelectedTool));
					if (_toolColors.ContainsKey(SelectedTool.Value))
					{
						SelectColor(Colors.Single(c => c.Color == _toolColors[SelectedTool.Value].Color));
					}

					TextSize = _toolSizes[DrawingTool.TextEntry];
					if (SelectedTool != DrawingTool.TextEntry) UpdateStrokeWidth();
				}

				// Cleared while charts load. The finally block sets it back to true even when
				// loading throws.
				_initialized = false;
				foreach (Chart chart in charts)
				{
					// Languages that are already cached are skipped, so calling this again does
					// not fetch their lists again.
					if (!_chartAnnotationOptions.Keys.Contains(chart.ChartLanguageID))
					{
						bool hasDuplicateSections = chart.Sections.HasDuplicates();
						AnnotationListResult annotationsListResult = await _annotationService.GetAnnotationListAsync(chart.SongID, chart.ChartLanguageID, chart.ChartType, checkInternetConnection);
						ObservableCollection<AnnotationOptionViewModel> annotationOptions;
						if (annotationsListResult.IsSuccess)
						{
							// Lists newest IDs first. The conversion then puts the None option in
							// front, at index 0.
							List<AnnotationListItem> cloudAnnotations = annotationsListResult.Payload.OrderByDescending(a => a.ID).ToList();
							annotationOptions = ConvertAnnotationListItemsToAnnotationOptionViewModels(cloudAnnotations);
							_cloudAnnotations[chart.ChartLanguageID] = cloudAnnotations;
						}
						else
						{
							// On failure only the None option is cached, and no cloud list is
							// stored, so later list edits for this language leave the cloud cache
							// alone.
							annotationOptions = new ObservableCollection<AnnotationOptionViewModel> { new AnnotationOptionViewModel(NONE_ANNOTATION_OPTION_ID, AppResources.NoneText, version: 0, false) };
						}
						_chartAnnotationOptions[chart.ChartLanguageID] = new AnnotationOptions(chart.ChartType, hasDuplicateSections, annotationOptions);
					}
				}

				// With several charts, nothing becomes current here, and the caller has to call
				// ChartSelected later.
				if (charts.Length == 1)
				{
					await ChartSelected(charts.First());
				}
			}
			finally
			{
				_mutex.Release();
				_initialized = true;
			}
		}

		/// <summary>
		/// Clears both per-language caches after the base dispose.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			_cloudAnnotations.Clear();
			_chartAnnotationOptions.Clear();
		}

		/// <summary>
		/// Makes a chart current. Moving to a different language first saves pending edits and
		/// empties the drawing, then the cached options for that language are applied.
		/// </summary>
		public async Task ChartSelected(Chart chart)
		{
			// ChartLanguageID starts at the int default of 0, so the first chart with a non-zero
			// ID also goes through the save-and-reset step.
			if (chart.ChartLanguageID != ChartLanguageID)
			{
				// Switched languages, go back to no annotation
				await SaveAndResetStateAsync();
			}

			ContentID = chart.SongID;
			ChartLanguageID = chart.ChartLanguageID;

			// When the language is not cached, the previous chart type, duplicate flag and
			// AnnotationOptions stay in place.
			if (_chartAnnotationOptions.ContainsKey(ChartLanguageID))
			{
				AnnotationOptions cached = _chartAnnotationOptions[ChartLanguageID];
				_chartType = cached.ChartType;
				_hasDuplicateSections = cached.HasDuplicateSections;
				AnnotationOptions = cached.Options;
			}
		}

		/// <summary>
		/// Returns the cached cloud list for the language when there is one. Otherwise it fetches
		/// the list without the connection check and caches it only on success.
		/// </summary>
		public async Task<IEnumerable<AnnotationListItem>> GetAnnotationListAsync(Chart chart)
		{
			if (!_cloudAnnotations.TryGetValue(chart.ChartLanguageID, out List<AnnotationListItem> cloudAnnotations))
			{
				AnnotationListResult annotationListResult = await _annotationService.GetAnnotationListAsync(chart.SongID, chart.ChartLanguageID, chart.ChartType, false);
				if (annotationListResult.IsSuccess)
				{
					cloudAnnotations = annotationListResult.Payload;
					if (_cloudAnnotations != null) _cloudAnnotations[chart.ChartLanguageID] = cloudAnnotations;
				}
			}

			// A failed fetch gives an empty sequence and is not cached, so the next call tries the
			// service again.
			return cloudAnnotations ?? Enumerable.Empty<AnnotationListItem>();
		}

		public void ToggleToolbar(bool closeToolbar) => IsToolbarOpen = !closeToolbar;

		public void ResetPopups()
		{
			IsAnnotationSelectionShowing = false;
			IsAnnotationToolSettingsShowing = false;
		}

		/// <summary>
		/// Records a snapshot before adding, so one undo removes exactly this annotation.
		/// </summary>
		public void AddAnnotation(Annotation annotation)
		{
			AddUndoPoint();
			_annotations.Add(annotation);
			_redoAnnotations.Clear();
			RaiseUndoRedoProperties();
		}

		/// <summary>
		/// Captures a cloned copy of the current drawing before a change. Any new change drops the
		/// redo history.
		/// </summary>
		public void AddUndoPoint()
		{
			_undoAnnotations.Push(new ObservableCollection<Annotation>(_annotations.Select(a => a.Clone())));
			_redoAnnotations.Clear();
			RaiseUndoRedoProperties();
		}

		/// <summary>
		/// Removes by the collection's equality, after recording an undo point.
		/// </summary>
		public void DeleteAnnotation(Annotation annotation)
		{
			AddUndoPoint();
			_annotations.Remove(annotation);
			_redoAnnotations.Clear();
			RaiseUndoRedoProperties();
		}

		/// <summary>
		/// Opens the toolbar only after initialization and once an option list exists for the
		/// current chart.
		/// </summary>
		private async Task OpenToolbarAsync()
		{
			if (!_initialized || AnnotationOptions == null)
			{
				return;
			}

			if (SelectedTool == null)
			{
				// Picks the first entry in Tools, which is the Pen, when no tool is active.
				SelectTool(Tools.First());
			}

			if (SelectedAnnotationOption == null)
			{
				// With no annotation selected, a local draft is created without a name prompt. The
				// user names it later, when it is saved.
				await SaveAndCreateAnnotationAsync(false);
			}

			IsToolbarOpen = true;

			// Puts back the stored width for the active tool, since StrokeWidth may still hold
			// another tool's value.
			if (StrokeWidth != _toolSizes[(DrawingTool)SelectedTool])
			{
				StrokeWidth = _toolSizes[(DrawingTool)SelectedTool];
			}

			if (_hasDuplicateSections)
			{
				// The warning is shown on every toolbar open until the user chooses the "don't
				// show again" option.
				await ShowDuplicateSectionsWarning();
			}
		}

		private void SelectTool(ISelectableOption<DrawingTool> selectedTool)
		{
			if (selectedTool == null)
			{
				return;
			}

			_selectingTool = true;
			try
			{
				// SelectedToolOption and LastSelectedTool are set even when this call ends up
				// deselecting the tool, so sizing and saved preferences keep using it.
				SelectedToolOption = (DrawingToolOption)selectedTool;

				if (selectedTool != null)
				{
					LastSelectedTool = selectedTool.Value;
				}
				// Works as a toggle. With Pen active, choosing Pen sets SelectedTool to null, and
				// choosing Eraser sets it to Eraser.
				SelectedTool = SelectedTool == selectedTool.Value ? (DrawingTool?)null : selectedTool.Value;

				foreach (ISelectableOption<DrawingTool> tool in Tools)
				{
					// Keeps the IsSelected flags of the options in step with SelectedTool, and
					// clears them all when the tool was toggled off.
					tool.IsSelected = tool.Value == SelectedTool;
				}

				ToggleToolSettingsEnabled();

				// Restores the remembered colour and size for the newly active tool. TextEntry
				// uses TextSize, and the other tools go through UpdateStrokeWidth.
				if (SelectedTool != null && _toolColors.ContainsKey((DrawingTool)SelectedTool))
				{
					SelectColor(_toolColors[(DrawingTool)SelectedTool]);
				}

				if (SelectedTool != null && _toolSizes.ContainsKey((DrawingTool)SelectedTool))
				{
					if (SelectedTool == DrawingTool.TextEntry)
					{
						TextSize = _toolSizes[(DrawingTool)SelectedTool];
					}
					else
					{
						UpdateStrokeWidth();
					}
				}
			}
			finally
			{
				_selectingTool = false;
			}
		}

		private void SelectColor(AnnotationColorOption selectedColor)
		{
			// Marks the matching option as selected in Colors, and records the choice for the
			// active tool so the colour comes back when that tool is selected again.
			SelectedColor = selectedColor.Value;

			foreach (AnnotationColorOption color in Colors)
			{
				color.IsSelected = color.Value == selectedColor.Value;
			}

			if (SelectedTool != null)
			{
				_toolColors[(DrawingTool)SelectedTool] = selectedColor;
			}
		}

		private void ToggleToolSettingsEnabled()
		{
			// The size slider needs an active tool. Colours are enabled only for a tool other than
			// Eraser, so with Eraser active the slider works and every colour is disabled.
			SizeSliderEnabled = SelectedTool != null;

			bool colorEnabled = SizeSliderEnabled && SelectedTool != DrawingTool.Eraser;
			foreach (AnnotationColorOption color in Colors)
			{
				color.IsEnabled = colorEnabled;
			}
		}

		private void UndoAnnotation()
		{
			// Example: with [A] drawn, adding B leaves undo = [[A]] and current = [A,B]. Undo then
			// pushes [A,B] onto redo and makes [A] current again.
			if (CanUndoAnnotations)
			{
				_redoAnnotations.Push(new ObservableCollection<Annotation>(_annotations.Select(a => a.Clone())));
				SetAnnotations(_undoAnnotations.Pop());
				RaiseUndoRedoProperties();
			}
		}

		private void RedoAnnotation()
		{
			// The reverse of undo: the current drawing is cloned onto the undo stack, and the top
			// redo snapshot becomes current.
			if (CanRedoAnnotations)
			{
				_undoAnnotations.Push(new ObservableCollection<Annotation>(_annotations.Select(a => a.Clone())));
				SetAnnotations(_redoAnnotations.Pop());
				RaiseUndoRedoProperties();
			}
		}

		private void SetAnnotations(ObservableCollection<Annotation> annotations)
		{
			// Swaps in the given collection itself, and then flips the paint trigger so the view
			// is notified.
			_annotations = annotations;
			PaintSurfaceLogicTrigger = !PaintSurfaceLogicTrigger;
		}

		private void SetAnnotations(IEnumerable<Annotation> annotations)
		{
			// Null or empty input clears the existing collection in place instead of installing a
			// new empty one.
			if (annotations != null && annotations.Any())
			{
				SetAnnotations(annotations.AsObservableCollection());
			}
			else
			{
				ClearAnnotations();
			}
		}

		private void ClearAnnotations()
		{
			// The clear is queued to the main thread, so it happens after this method returns and
			// not right away.
			Device.BeginInvokeOnMainThread(() =>
			{
				_annotations.Clear();
				PaintSurfaceLogicTrigger = !PaintSurfaceLogicTrigger;
			});
		}

		private void ClearAnnotationsWithUndo()
		{
			// Records an undo point only when there is something to clear, so an empty clear
			// leaves the history unchanged.
			if (_annotations != null && _annotations.Any())
			{
				AddUndoPoint();
				ClearAnnotations();
			}
		}

		/// <summary>
		/// The undo and redo availability notifications are raised on the main thread.
		/// </summary>
		private void RaiseUndoRedoProperties() => Device.BeginInvokeOnMainThread(() =>
		{
			RaisePropertyChanged(nameof(CanRedoAnnotations));
			RaisePropertyChanged(nameof(CanUndoAnnotations));
		});

		#region Popups

		private void OpenAnnotationToolSettings()
		{
			// The two popups exclude each other, so opening the tool settings hides the annotation
			// list.
			IsAnnotationSelectionShowing = false;
			IsAnnotationToolSettingsShowing = true;
			PopupOpenRequested?.Invoke();
		}

		private void OpenAnnotationSelection()
		{
			// No need to show "None" option
			if (AnnotationOptions.Count > 1)
			{
				// Showing the list also hides the tool settings popup and asks the view to open a
				// popup.
				IsAnnotationSelectionShowing = true;
				IsAnnotationToolSettingsShowing = false;
				PopupOpenRequested?.Invoke();
			}
		}

		private void CloseAnnotationSelection()
		{
			// Closing the list also leaves edit mode, so the list opens in normal mode the next
			// time.
			IsEditing = false;
			IsAnnotationSelectionShowing = false;
			PopupCloseRequested?.Invoke();
		}

		private void ToggleEditAnnotations()
		{
			IsEditing = !IsEditing;
		}

		#endregion

		#region Create

		/// <summary>
		/// Saves existing if needed and creates the new annotation
		/// </summary>
		/// <param name="promptSaveImmediately">Immediately prompts to save</param>
		private async Task SaveAndCreateAnnotationAsync(bool promptSaveImmediately = false, string title = null, IEnumerable<Annotation> annotations = null)
		{
			// Ignored while a create or a save-as-new is already running, which stops repeated
			// taps from starting a second one.
			if (IsCreatingNew || IsSavingAsNewToCloud)
				return;

			await SaveIfNeededAsync();
			await CreateAnnotationAsync(promptSaveImmediately, title, annotations);
		}

		/// <summary>
		/// Builds a default title from the resource text and TEMPID when none is given. It then
		/// either saves right away under a user-chosen name or starts an unsaved local draft.
		/// </summary>
		private async Task CreateAnnotationAsync(bool promptSaveImmediately = false, string title = null, IEnumerable<Annotation> annotations = null)
		{
			if (string.IsNullOrWhiteSpace(title))
			{
				title = $"{AppResources.NewAnnotationText} {TEMPID}";
			}

			if (promptSaveImmediately)
			{
				// Asks for a name and creates the annotation on the service first, and closes the
				// list afterwards.
				await SaveAndSelectNewAnnotationAsync(title, annotations);
				CloseAnnotationSelection();
			}
			else
			{
				CloseAnnotationSelection();

				// The draft uses TEMPID as its ID and version 0 and is not added to
				// AnnotationOptions. Later, SaveIfNeededAsync does not find it in the list and
				// creates it instead of updating it.
				AnnotationOptionViewModel annotationOption = new AnnotationOptionViewModel(TEMPID, title, version: 0, isSelected: true, true);
				await SelectAnnotationAsync(annotationOption, true, false, true);
				// The draft starts with an empty history and either the given annotations or an
				// empty drawing.
				ClearAndRaiseUndoRedo();
				SetAnnotations(annotations);
			}
		}

		#endregion

		#region Save

		private async Task SaveAsNewAsync()
		{
			// A version above 0 means the annotation already exists on the service, so it is
			// duplicated there. A draft is instead created under a name the user confirms.
			if (SelectedAnnotationOption.Version > 0)
				await DuplicateAsync(SelectedAnnotationOption);
			else
				await SaveDefaultAnnotationAsync(SelectedAnnotationOption.Title);
		}

		/// <summary>
		/// Needs a connection and a name from the user. The copy is made on the service, added to
		/// the list and caches, and then selected with a fetch.
		/// </summary>
		private async Task DuplicateAsync(AnnotationOptionViewModel annotation)
		{
			if (IsSavingAsNewToCloud || IsCreatingNew || annotation == null)
				return;

			// Read only when offline, skip
			if (!ChartBuilderApp.Connectivity.IsConnected)
			{
				await ChartBuilderApp.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
					AppResources.OfflineChartBuilderMessageText, "OK");
				return;
			}

			// Offers the source title followed by the localized copy text as the default name. A
			// blank answer cancels.
			string name = await GetNameFromUser(annotation.Title + " " + AppResources.CopyText);
			if (!string.IsNullOrWhiteSpace(name))
			{
				// Set before the service call so that SaveAndCreateAnnotationAsync and further
				// duplicates are refused until it finishes.
				this.IsSavingAsNewToCloud = true;
				AnnotationListItemResult duplicateResult =
					await _annotationService.DuplicateAnnotationAsync(annotation.ID, ContentID, ChartLanguageID, _chartType, name);

				if (duplicateResult.IsSuccess && duplicateResult.Payload != null)
				{
					if (_cloudAnnotations.ContainsKey(ChartLanguageID))
						_cloudAnnotations[ChartLanguageID].Add(duplicateResult.Payload);
					AnnotationOptionViewModel newOption =
						AddAnnotationOption(duplicateResult.Payload.ID, duplicateResult.Payload.Title, duplicateResult.Payload.Version);
					await SaveAndSelectAnnotationAsync(newOption, true, true);
				}

				this.IsSavingAsNewToCloud = false;
				CloseAnnotationSelection();
			}
		}

		private AnnotationOptionViewModel AddAnnotationOption(int annotationID, string title, int version)
		{
			// Inserted at index 1, so the None option stays first. An Added message is sent so
			// other view models can update their lists.
			AnnotationOptionViewModel newOption = new AnnotationOptionViewModel(annotationID, title, version,
				isSelected: false);
			AnnotationOptions.Insert(1, newOption);

			ChartBuilderApp.Messenger.Send(new AnnotationUpdatedMessage(newOption.ID, newOption.Title, AnnotationUpdatedMessage.ChangeType.Added));

			return newOption;
		}

		private async Task SaveIfNeededAsync()
		{
			// Does nothing without a selection or without undo history, since an empty history
			// means no edits since the last load.
			if (SelectedAnnotationOption == null)
				return;

			if (CanUndoAnnotations)
			{
				// An ID found in the list is an existing annotation and gets updated. A draft is
				// only created, after a name prompt, when it has at least one annotation.
				if (AnnotationOptions != null && AnnotationOptions.Select(a => a.ID).Contains(SelectedAnnotationOption.ID))
				{
					await SaveChangesAsync();
				}
				else if (_annotations != null && _annotations.Any())
				{
					await SaveDefaultAnnotationAsync(SelectedAnnotationOption.Title);
				}
			}
		}

		private async Task FinishEditingAsync()
		{
			// Saves the tool preferences before the annotation, and closes the toolbar only after
			// both steps finish.
			await SavePreferencesAsync();
			await SaveIfNeededAsync();
			ToggleToolbar(true);
		}

		/// <summary>
		/// Uploads the current drawing for the selected annotation. The version and local-change
		/// state are applied only if the same annotation is still selected and is not being deleted
		/// once the call returns.
		/// </summary>
		private Task SaveChangesAsync() => RunIsBusyTaskAsync(async () =>
		{
			if (SelectedAnnotationOption == null)
			{
				return;
			}

			// The ID is captured before awaiting, so the result can be matched against whatever is
			// selected after the await.
			int id = SelectedAnnotationOption.ID;
			AnnotationListItemResult updateResult = await _annotationService.UpdateAnnotationAsync(id,
				ContentID, ChartLanguageID, _chartType, SelectedAnnotationOption.Title, SelectedAnnotationOption.Version, _annotations.ToList());

			// HACK: Ensure that the annotation we were saving wasn't deleted because of a change to another language
			bool annotationDeleted = _annotationBeingDeleted?.ID == id;
			if (updateResult.IsSuccess && updateResult.Payload != null && SelectedAnnotationOption?.ID == id && !annotationDeleted)
			{
				SelectedAnnotationOption.Version = updateResult.Payload.Version;
				SelectedAnnotationOption.HasLocalChanges = updateResult.Payload.HasLocalChanges;
				if (updateResult.Payload.HasLocalChanges)
				{
					// When a newer version exists and the device is online, the cloud copy is
					// fetched and a conflict can be resolved. In all other cases with local
					// changes left, the offline-changes notice is shown.
					if (updateResult.Payload.IsNewVersionAvailable && ChartBuilderApp.Connectivity.IsConnected)
					{
						// Check for a more recent change with the cloud, this will be a conflict
						ChartAnnotationResult annotationResult = await _annotationService.GetAnnotationAsync(id, ContentID, ChartLanguageID, _chartType, false, false);
						if (annotationResult.IsSuccess && annotationResult.Payload != null)
						{
							await CheckForAndResolveConflictsAsync(SelectedAnnotationOption, annotationResult.Payload);
						}
					}
					else
					{
						ShowOfflineChangesMessage();
					}
				}
			}
		});

		/// <summary>
		/// Asks for a name and creates the annotation from the current drawing. A blank name
		/// cancels with no service call.
		/// </summary>
		private async Task SaveDefaultAnnotationAsync(string title)
		{
			string name = await GetNameFromUser(title);
			if (!string.IsNullOrWhiteSpace(name))
			{
				await RunIsBusyTaskAsync(async () =>
				{
					AnnotationListItemResult saveResult = await _annotationService.CreateAnnotationAsync(ContentID, ChartLanguageID, _chartType, name, _annotations.ToList());
					if (saveResult.IsSuccess && saveResult.Payload != null)
					{
						if (_cloudAnnotations.ContainsKey(ChartLanguageID))
							_cloudAnnotations[ChartLanguageID].Add(saveResult.Payload);
						AnnotationOptionViewModel newOption =
							AddAnnotationOption(saveResult.Payload.ID, saveResult.Payload.Title, saveResult.Payload.Version);
						// Selected without fetching, so the drawing on screen stays as it is.
						await SelectAnnotationAsync(newOption, true, false);

						// Moved on so the next draft gets a different ID and default title.
						TEMPID++;

						if (saveResult.Payload.HasLocalChanges)
						{
							ShowOfflineChangesMessage();
						}
					}
				});

				RaisePropertyChanged(nameof(ShowAnnotationSelection));
			}
		}

		/// <summary>
		/// Creates an annotation from the given drawings without selecting it. It returns the new
		/// option, or null when the name prompt is cancelled or the service call fails.
		/// </summary>
		private async Task<AnnotationOptionViewModel> SaveNewAnnotationAsync(string title, IEnumerable<Annotation> annotations = null)
		{
			AnnotationOptionViewModel result = null;
			string name = await GetNameFromUser(title);
			if (!string.IsNullOrWhiteSpace(name))
			{
				IsCreatingNew = true;
				AnnotationListItemResult saveResult = await _annotationService.CreateAnnotationAsync(ContentID, ChartLanguageID,
					_chartType, name, annotations?.ToList());
				if (saveResult.IsSuccess && saveResult.Payload != null)
				{
					if (_cloudAnnotations.ContainsKey(ChartLanguageID))
						_cloudAnnotations[ChartLanguageID].Add(saveResult.Payload);
					result = AddAnnotationOption(saveResult.Payload.ID, saveResult.Payload.Title, saveResult.Payload.Version);

					TEMPID++;

					if (saveResult.Payload.HasLocalChanges)
					{
						ShowOfflineChangesMessage();
					}
				}

				RaisePropertyChanged(nameof(ShowAnnotationSelection));
				IsCreatingNew = false;
			}

			return result;
		}

		#endregion

		#region Duplicate

		/// <summary>
		/// Creates through a name prompt, then selects the result without fetching and installs the
		/// given annotations as a fresh drawing with no history. Nothing changes if the create is
		/// cancelled or fails.
		/// </summary>
		private async Task SaveAndSelectNewAnnotationAsync(string title, IEnumerable<Annotation> annotations = null)
		{
			AnnotationOptionViewModel newOption = null;
			await RunIsBusyTaskAsync(async () =>
			{
				newOption = await SaveNewAnnotationAsync(title, annotations);
			});
			if (newOption != null)
			{
				await SelectAnnotationAsync(newOption, true, false);
				ClearAndRaiseUndoRedo();
				SetAnnotations(annotations);
			}
		}

		#endregion

		#region Select

		/// <summary>
		/// Renames on the service, and on success updates the cached list item, the option's
		/// version and title, and tells other view models about the rename.
		/// </summary>
		private async Task EditNameAsync(AnnotationOptionViewModel annotation)
		{
			string name = await GetNameFromUser(annotation.Title);
			if (!string.IsNullOrWhiteSpace(name))
			{
				await RunIsBusyTaskAsync(async () =>
				{
					AnnotationListItemResult annotationResult = await _annotationService.RenameAnnotationAsync(annotation.ID, ContentID, ChartLanguageID, _chartType, name);
					if (annotationResult.IsSuccess)
					{
						if (_cloudAnnotations.ContainsKey(ChartLanguageID))
						{
							AnnotationListItem listItem = _cloudAnnotations[ChartLanguageID].SingleOrDefault(a => a.ID == annotation.ID);
							if (listItem != null)
								listItem.Title = name;
						}

						annotation.Version = annotationResult.Payload.Version;

						ChartBuilderApp.Messenger.Send(new AnnotationUpdatedMessage(annotation.ID, name, AnnotationUpdatedMessage.ChangeType.Renamed));

						AnnotationOptions.Single(a => a.ID == annotation.ID).Title = name;
					}
				});
			}
		}

		/// <summary>
		/// Saves pending edits for the current annotation before switching. The history is cleared
		/// after the switch so the loaded drawing becomes the new baseline.
		/// </summary>
		private async Task SaveAndSelectAnnotationAsync(AnnotationOptionViewModel selectedAnnotation, bool closeDialog = true, bool shouldFetch = true)
		{
			await SaveIfNeededAsync();
			await SelectAnnotationAsync(selectedAnnotation, closeDialog, shouldFetch);
			ClearAndRaiseUndoRedo();
		}

		/// <summary>
		/// Makes the given option current. For None it clears the drawing and closes the toolbar.
		/// Otherwise it fetches and installs the saved drawing when shouldFetch is set, or just
		/// marks the option as selected.
		/// </summary>
		private async Task SelectAnnotationAsync(AnnotationOptionViewModel selectedAnnotation, bool closeDialog = true, bool shouldFetch = true,
			bool shouldCloseToolbar = true)
		{
			if (selectedAnnotation == null)
				return;

			// Don't fetch if "None" is selected
			if (selectedAnnotation.ID == NONE_ANNOTATION_OPTION_ID)
			{
				MarkSelected();
				ClearAnnotations();
				// MarkSelected has just set the None option as selected and announced it, and here
				// the selection is cleared so no annotation is current.
				SelectedAnnotationOption = null;
				// Only this branch reads shouldCloseToolbar, and it decides whether the selection
				// popup is closed. The toolbar itself is closed either way.
				if (shouldCloseToolbar)
					CloseAnnotationSelection();
				ToggleToolbar(true);
				return;
			}

			// The fetch uses the connection-check setting kept from InitializeAsync.
			if (shouldFetch)
			{
				ChartAnnotationResult annotationResult =
					await _annotationService.GetAnnotationAsync(selectedAnnotation.ID, ContentID, ChartLanguageID, _chartType,
						_checkInternetConnection, false);
				if (annotationResult.IsSuccess)
				{
					MarkSelected();

					// Resetting the history and installing the drawing run together on the main
					// thread, so the view sees the new drawing with an empty history.
					Device.BeginInvokeOnMainThread(() =>
					{
						ClearAndRaiseUndoRedo();
						SetAnnotations(annotationResult.Payload.Annotations);
					});
				}
				else if (SelectedAnnotationOption != null)
				{
					// Selection failed, announce the current selection again
					ChartBuilderApp.Messenger.Send(new AnnotationUpdatedMessage(SelectedAnnotationOption.ID, SelectedAnnotationOption.Title, AnnotationUpdatedMessage.ChangeType.Selected));
					// Returns before the closeDialog step, so the selection popup stays open after
					// a failed fetch. With no current selection, a failure falls through instead.
					return;
				}
			}
			else
			{
				MarkSelected();
			}

			if (closeDialog)
			{
				CloseAnnotationSelection();
			}

			// Sets the selection, updates the IsSelected flag of every listed option, and
			// announces the change. An option that is not in the list, such as a draft, leaves
			// every flag false.
			void MarkSelected()
			{
				SelectedAnnotationOption = selectedAnnotation;
				foreach (AnnotationOptionViewModel option in AnnotationOptions)
				{
					option.IsSelected = option.ID == selectedAnnotation.ID;
				}

				ChartBuilderApp.Messenger.Send(new AnnotationUpdatedMessage(selectedAnnotation.ID, selectedAnnotation.Title, AnnotationUpdatedMessage.ChangeType.Selected));
			}
		}

		#endregion Select

		#region Delete

		private async Task DeleteAnnotationAsync(AnnotationOptionViewModel deletedAnnotation)
		{
			// Recorded before the service call so that an overlapping SaveChangesAsync for the
			// same ID ignores its own result.
			_annotationBeingDeleted = deletedAnnotation;
			LogicResultBase deleteResult = await _annotationService.DeleteAnnotationAsync(deletedAnnotation.ID, ContentID, ChartLanguageID, _chartType);

			// The list and selection change only when the service reports success.
			if (deleteResult.IsSuccess)
				await RemoveDeletedAnnotationAndSelectOtherIfNeededAsync(deletedAnnotation);
			_annotationBeingDeleted = null;
		}

		private void RemoveDeletedAnnotation(AnnotationOptionViewModel deletedAnnotation)
		{
			// The option is removed from the list and the removal announced only when a cloud list
			// is cached for this language.
			if (_cloudAnnotations.ContainsKey(ChartLanguageID))
			{
				List<AnnotationListItem> listItems = _cloudAnnotations[ChartLanguageID];
				AnnotationListItem listItemToRemove = listItems.SingleOrDefault(a => a.ID == deletedAnnotation.ID);
				if (listItemToRemove != null)
					listItems.Remove(listItemToRemove);
				AnnotationOptions.Remove(deletedAnnotation);
				RaisePropertyChanged(nameof(ShowAnnotationSelection));

				ChartBuilderApp.Messenger.Send(new AnnotationUpdatedMessage(deletedAnnotation.ID, deletedAnnotation.Title, AnnotationUpdatedMessage.ChangeType.Removed));
			}
		}

		private async Task RemoveDeletedAnnotationAndSelectOtherIfNeededAsync(AnnotationOptionViewModel deletedAnnotation)
		{
			RemoveDeletedAnnotation(deletedAnnotation);
			// Only a deleted annotation that was selected needs a replacement.
			if (SelectedAnnotationOption?.ID == deletedAnnotation.ID)
			{
				SelectedAnnotationOption = null;

				// Select another annotation if it exists
				if (AnnotationOptions.Count > 1)
				{
					// Index 1 is the first real annotation after None. It is selected without
					// closing the dialog, and the history is reset.
					await SelectAnnotationAsync(AnnotationOptions.Skip(1).First(), false);
					ClearAndRaiseUndoRedo();
				}
				else
				{
					// When only None is left, a new unnamed local draft takes the place of the
					// selection.
					await CreateAnnotationAsync();
				}
			}
		}

		#endregion Delete

		#region Sync

		/// <summary>
		/// Uploads one annotation's local changes. A success clears its local-change flag, a cloud
		/// deletion removes it, and any other failure that carries a payload goes to conflict
		/// resolution.
		/// </summary>
		private async Task Sync(AnnotationOptionViewModel annotationOption)
		{
			// IsSyncing acts as a per-option guard, so a second sync of the same option is ignored
			// while one is running.
			if (annotationOption == null || annotationOption.IsSyncing) return;
			if (!ChartBuilderApp.Connectivity.IsConnected)
			{
				await ChartBuilderApp.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
					AppResources.OfflineChartBuilderMessageText, "OK");
				return;
			}

			annotationOption.IsSyncing = true;
			AnnotationSyncLogicResult syncResult = await _annotationService.SyncAnnotation(annotationOption.ID, ContentID, ChartLanguageID, _chartType);
			if (syncResult == null) return;
			if (syncResult.IsSuccess)
			{
				annotationOption.HasLocalChanges = false;
			}
			else if (syncResult.Payload != null)
			{
				// When the annotation was deleted in the cloud, the user is told first, then it is
				// removed locally and another one is selected if needed.
				if (syncResult.Payload.DeletedInCloud)
				{
					await _userNotifier.ShowOptionsDialogAsync(AppResources.AnnotationSyncDeleteMessage, null, "OK");
					await RemoveDeletedAnnotationAndSelectOtherIfNeededAsync(annotationOption);
				}
				else
				{
					await CheckForAndResolveConflictsAsync(annotationOption, syncResult.Payload.Annotation);
				}
			}
			annotationOption.IsSyncing = false;
		}

		/// <summary>
		/// Acts only when the given annotation reports a newer cloud version. The user then chooses
		/// to keep this version, take the cloud version, or save this one as a new annotation.
		/// </summary>
		private async Task CheckForAndResolveConflictsAsync(AnnotationOptionViewModel annotationOption, ChartAnnotation annotation)
		{
			if (annotation == null)
				return;
			if (annotation.IsNewVersionAvailable)
			{
				(string option, OptionDialogActionStyle style)[] options;
				// The same three choices are offered on every platform, but the action style given
				// to each choice depends on whether the device runs Android.
				if (Device.IsAndroid)
				{
					options = new[] { (AppResources.ThisVersionText, OptionDialogActionStyle.Negative), (AppResources.CloudVersionText, OptionDialogActionStyle.Accept), (AppResources.SaveAsNewText, OptionDialogActionStyle.Positive) };
				}
				else
				{
					options = new[] { (AppResources.ThisVersionText, OptionDialogActionStyle.Positive), (AppResources.CloudVersionText, OptionDialogActionStyle.Positive), (AppResources.SaveAsNewText, OptionDialogActionStyle.Negative) };
				}

				string userOption = await ChartBuilderApp.UserNotifier.ShowOptionsDialogAsync(AppResources.AnnotationsConflictMessageText, AppResources.ThereIsAConflictText,
					options);
				// The answer is matched by its localized text, so a dismissal or any other value
				// changes nothing.
				if (userOption == AppResources.ThisVersionText)
				{
					// Sends the local annotation with the second argument set to true, then takes
					// the returned version and local-change state.
					AnnotationListItemResult updateResult =
						await _annotationService.UpdateAnnotationAsync(annotation, true);
					if (updateResult.IsSuccess)
					{
						annotationOption.Version = updateResult.Payload.Version;
						annotationOption.HasLocalChanges = updateResult.Payload.HasLocalChanges;
						if (updateResult.Payload.HasLocalChanges)
						{
							ShowOfflineChangesMessage();
						}
					}
				}
				else if (userOption == AppResources.CloudVersionText)
				{
					// Reads the cloud version and flags again, and reloads the drawing only if
					// this option is the one selected.
					await RefreshMetadata();
					if (annotationOption.IsSelected)
					{
						await SelectAnnotationAsync(annotationOption, false);
						ClearAndRaiseUndoRedo();
					}
				}
				else
				{
					// Stores the conflicting local drawings under their own title as a new
					// annotation. If the original was selected, the new one replaces it on screen.
					AnnotationOptionViewModel result =
						await SaveNewAnnotationAsync(annotation.Title, annotation.Annotations);
					if (result != null)
					{
						await RefreshMetadata();
						if (annotationOption.IsSelected)
						{
							await SelectAnnotationAsync(result, false);
							ClearAndRaiseUndoRedo();
						}
					}
				}
			}

			// We can re-fetch the original
			async Task RefreshMetadata()
			{
				// The last argument is true here, unlike the selection fetches, and only the
				// version and local-change flag are taken from the result.
				ChartAnnotationResult annotationResult =
					await _annotationService.GetAnnotationAsync(annotation.ID, annotation.ContentID, annotation.ChartLanguageID, annotation.ContentType, false, true);
				if (annotationResult.IsSuccess)
				{
					annotationOption.Version = annotationResult.Payload.Version;
					annotationOption.HasLocalChanges = annotationResult.Payload.HasLocalChanges;
				}
			}
		}

		/// <summary>
		/// Notifies the user a change couldn't be upload to the cloud
		/// </summary>
		private void ShowOfflineChangesMessage() => IsOfflineChangesMessageShowing = true;

		#endregion Sync

		#region Refresh

		/// <summary>
		/// Fetches the option list again, and when refreshSelected is set also reloads the open
		/// annotation. The two refreshes run side by side, and a flag refuses overlapping calls.
		/// </summary>
		private async Task RefreshAnnotationsAsync(bool refreshSelected)
		{
			if (IsRefreshingAnnotations)
				return;
			IsRefreshingAnnotations = true;

			// While offline, the user sees a notice and the flag is cleared before returning.
			if (IsOffline)
			{
				await ChartBuilderApp.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText,
					AppResources.OfflineChartBuilderMessageText, "OK");
				IsRefreshingAnnotations = false;
				return;
			}

			// The current chart is captured before awaiting, so results are applied to the chart
			// that was active when the refresh began.
			int contentID = ContentID;
			int chartLanguageID = ChartLanguageID;
			ChartContentType chartType = _chartType;
			bool hasDuplicateSections = _hasDuplicateSections;
			// With refreshSelected, both tasks start together and this waits for both of them to
			// finish.
			await (refreshSelected
					? Task.WhenAll(RefreshAnnotationsListAsync(), RefreshSelectedAnnotationIfItExistsAsync())
					: RefreshAnnotationsListAsync()
			);

			IsRefreshingAnnotations = false;

			async Task RefreshAnnotationsListAsync()
			{
				// Exceptions are logged and not rethrown, so IsRefreshingAnnotations is still
				// reset afterwards.
				try
				{
					AnnotationListResult result =
						await _annotationService.GetAnnotationListAsync(contentID, chartLanguageID, chartType,
							false);

					if (result.IsSuccess)
					{
						List<AnnotationListItem> annotationsList = result.Payload;
						// The visible list is replaced only if the user is still on the same
						// language. The message below goes out in every case.
						if (chartLanguageID == ChartLanguageID)
							SetAnnotationsFromRefresh(chartLanguageID, chartType, hasDuplicateSections, annotationsList);
						ChartBuilderApp.Messenger.Send(new AnnotationsUpdatedMessage(chartLanguageID, annotationsList, chartType, hasDuplicateSections));
					}
				}
				catch (Exception e)
				{
					ChartBuilderApp.Logger("", "RefreshAnnotationsAsync").Error(e, "Error refreshing annotations list");
				}
			}

			async Task RefreshSelectedAnnotationIfItExistsAsync()
			{
				try
				{
					// Pending edits are saved first so the reload does not throw them away.
					await SaveIfNeededAsync();
					// An ID above 0 leaves out the None option.
					if (SelectedAnnotationOption != null && SelectedAnnotationOption.ID > 0)
					{
						ChartAnnotationResult annotationResult =
							await _annotationService.GetAnnotationAsync(SelectedAnnotationOption.ID, contentID,
								chartLanguageID, chartType, false, false);
						// When the fetched annotation reports a newer version, the drawing on
						// screen is left alone.
						if (annotationResult.IsSuccess && !annotationResult.Payload.IsNewVersionAvailable)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								ClearAndRaiseUndoRedo();
								SetAnnotations(annotationResult.Payload.Annotations);
							});
						}
					}
				}
				catch (Exception e)
				{
					ChartBuilderApp.Logger("", "RefreshAnnotationsAsync").Error(e, "Error refreshing selected annotation");
				}
			}
		}

		/// <summary>
		/// The first argument is used as the language key for both caches and is compared with
		/// ChartLanguageID.
		/// </summary>
		private void SetAnnotationsFromRefresh(int contentID, ChartContentType chartType, bool hasDuplicates, List<AnnotationListItem> annotationsList)
		{
			_cloudAnnotations[contentID] = annotationsList;
			ObservableCollection<AnnotationOptionViewModel> options = ConvertAnnotationListItemsToAnnotationOptionViewModels(annotationsList);
			_chartAnnotationOptions[contentID] = new AnnotationOptions(chartType, hasDuplicates, options);

			// Caches are updated for any language, but the visible list only changes for the
			// current one.
			if (ChartLanguageID != contentID)
				return;
			AnnotationOptions = options;
			// The new list contains new option objects, so the selected annotation is found again
			// by ID and its flag set. SelectedAnnotationOption is switched to the new object only
			// when the titles differ.
			AnnotationOptionViewModel selectedAnnotation = AnnotationOptions.FirstOrDefault(x => x.ID == SelectedAnnotationOption?.ID);
			if (selectedAnnotation != null)
			{
				selectedAnnotation.IsSelected = true;
				if (selectedAnnotation.Title != SelectedAnnotationOption.Title)
					SelectedAnnotationOption = selectedAnnotation;
			}
		}

		#endregion Refresh

		#region Helpers

		/// <summary>
		/// Save the current annotation if needed and reset state to show no annotation state
		/// </summary>
		private async Task SaveAndResetStateAsync()
		{
			// Called on a language switch. The history is cleared as well, so edits made on the
			// old chart cannot be undone onto the new one.
			await SaveIfNeededAsync();
			ClearAnnotations();
			ClearAndRaiseUndoRedo();
		}

		/// <summary>
		/// Callers treat a null or whitespace result as a cancel.
		/// </summary>
		private Task<string> GetNameFromUser(string initialValue) =>
			_userNotifier.GetInputFromUser(AppResources.NameYourAnnotationText, initialValue, AppResources.AnnotationNameValidationText, AppResources.SaveText);

		/// <summary>
		/// Loads the active tool's stored width and moves the slider to match. Nothing happens when
		/// no tool is active.
		/// </summary>
		private void UpdateStrokeWidth()
		{
			if (SelectedTool == null)
				return;
			StrokeWidth = _toolSizes[(DrawingTool)SelectedTool];
			UpdateStrokeWidthPercent();
		}

		/// <summary>
		/// Shown until the user picks the "don't show again" option. Choosing the other option
		/// leaves the flag unset, so the warning comes back.
		/// </summary>
		private async Task ShowDuplicateSectionsWarning()
		{
			bool hasShown = await _userNotificationFlagService.HasShownNotificationAsync(UserNotification.AnnotationsDuplicateSections);
			if (!hasShown)
			{
				string selectedOption = await _userNotifier.ShowOptionsDialogAsync(
					AppResources.DuplicateAnnotationsMessageText,
					AppResources.DuplicateAnnotationsTitleText,
					AppResources.DontShowAgainText,
					AppResources.GotItText);
				if (selectedOption == AppResources.DontShowAgainText)
				{
					await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.AnnotationsDuplicateSections, true);
				}
			}
		}

		/// <summary>
		/// Empties both history stacks, which also makes SaveIfNeededAsync treat the drawing as
		/// unchanged.
		/// </summary>
		private void ClearAndRaiseUndoRedo()
		{
			_undoAnnotations.Clear();
			_redoAnnotations.Clear();
			RaiseUndoRedoProperties();
		}

		/// <summary>
		/// Keeps the order of the service list and puts None at index 0, which the Count &gt; 1
		/// checks and the Skip(1) replacement depend on.
		/// </summary>
		private ObservableCollection<AnnotationOptionViewModel> ConvertAnnotationListItemsToAnnotationOptionViewModels(List<AnnotationListItem> annotationListItems)
		{
			List<AnnotationOptionViewModel> annotations = annotationListItems
				.Select(a => new AnnotationOptionViewModel(a.ID, a.Title, a.Version, isSelected: false, a.HasLocalChanges)).ToList();
			annotations.Insert(0, new AnnotationOptionViewModel(NONE_ANNOTATION_OPTION_ID, AppResources.NoneText, version: 0, isSelected: false));
			ObservableCollection<AnnotationOptionViewModel> options = new ObservableCollection<AnnotationOptionViewModel>(annotations);
			return options;
		}

		#endregion

		#region Convenience

		/// <summary>
		/// Runs when the slider drag ends and snaps it to the rounded width. Example: with a range
		/// of 2 to 22, a fraction of 0.53 stored 13, and snapping gives (13 − 2) / 20 = 0.55.
		/// </summary>
		private void StrokeWidthPercentChangeCompleted() => UpdateStrokeWidthPercent();

		/// <summary>
		/// Maps the width onto a 0 to 1 fraction of the active option's range. Example: a width of
		/// 12 in a 2 to 22 range gives (12 − 2) / 20 = 0.5.
		/// </summary>
		private void UpdateStrokeWidthPercent() => StrokeWidthPercent =
			((float)StrokeWidth - SelectedToolOption.MinStrokeWidth) / (SelectedToolOption.MaxStrokeWidth - SelectedToolOption.MinStrokeWidth);

		private void OnStrokeWidthPercentChanged()
		{
			// Tool switches set the percent themselves, and this return stops that value from
			// being converted back into a new size.
			if (_selectingTool)
			{
				return;
			}
			// Only applies while the toolbar is open with a stroke tool active. TextEntry uses
			// TextSize instead.
			if (SelectedTool != null && SelectedTool != DrawingTool.TextEntry && IsToolbarOpen)
			{
				// The reverse of UpdateStrokeWidthPercent. Example: 0.5 in a 2 to 22 range gives
				// 0.5 × 20 + 2 = 12, which is rounded and stored for the tool.
				double delta = StrokeWidthPercent * (SelectedToolOption.MaxStrokeWidth - SelectedToolOption.MinStrokeWidth) +
				               SelectedToolOption.MinStrokeWidth;
				_toolSizes[(DrawingTool)SelectedTool] = StrokeWidth = (int)Math.Round(delta);
			}
		}

		private void OnTextSizeChanged()
		{
			// The size is stored only while TextEntry is active, so loading a size for another
			// tool does not overwrite the text size.
			if (SelectedTool != null && SelectedTool == DrawingTool.TextEntry)
				_toolSizes[DrawingTool.TextEntry] = TextSize;
		}

		private async Task SavePreferencesAsync()
		{
			// Saves LastSelectedTool, so a tool that was tapped off is still the one restored next
			// time.
			_preferences.SelectedTool = LastSelectedTool;
			foreach (DrawingTool tool in Enum.GetValues(typeof(DrawingTool)))
			{
				int size = _toolSizes[tool];
				// Tools with no remembered colour are saved as None, which InitializeAsync reads
				// back as having no colour.
				var color = _toolColors.ContainsKey(tool) ? _toolColors[tool].Color : AnnotationColor.None;
				_preferences.ToolPreferences[tool] = (color, size);
			}

			await _annotationsPreferencesService.SaveAsync(_preferences);
		}

		private async void HandleAnnotationUpdatedMessage(AnnotationUpdatedMessage message)
		{
			// Follows selections and edits announced elsewhere for options in this list, and skips
			// the one that is already selected so it is not loaded twice.
			if ((message.Change == AnnotationUpdatedMessage.ChangeType.Selected || message.Change == AnnotationUpdatedMessage.ChangeType.Edited)
				&& AnnotationOptions != null && AnnotationOptions.Any() && SelectedAnnotationOption?.ID != message.ID)
			{
				AnnotationOptionViewModel option = AnnotationOptions.FirstOrDefault(a => a.ID == message.ID);
				if (option != null)
				{
					// Selected and Edited messages differ only in the shouldCloseToolbar argument,
					// which SelectAnnotationAsync reads only for the None option.
					await SelectAnnotationAsync(option, true, true, shouldCloseToolbar: message.Change == AnnotationUpdatedMessage.ChangeType.Selected);
					ClearAndRaiseUndoRedo();
				}
			}
		}

		private void HandleAnnotationsSyncedMessage(AnnotationsSyncedMessage message)
		{
			// Clears the local-change flag on every listed option whose ID appears in the synced
			// set.
			if (AnnotationOptions == null)
				return;

			// This could be a bit expensive if there are a lot of things syncing
			foreach (AnnotationOptionViewModel option in AnnotationOptions)
			{
				if (message.SyncedAnnotationIDs.Contains(option.ID))
					option.HasLocalChanges = false;
			}
		}

		#endregion
	}
}
