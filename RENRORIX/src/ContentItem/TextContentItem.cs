/*
 * Script-driven text item. ParseCustomAttribute stores text and font settings and flags what
 * changed, though FILENAME loads its file right away. ProcessSortedAttributes then applies them:
 * plain text or markup resolved through variables, font settings through an ItemHelper, a click
 * hook that opens an on-screen keyboard, and pinch zoom and rotate flags read from variables.
 * Callbacks registered on the component's ECHelper resolve the text, file or flags again when the
 * watched variables change. Initialize loads FileName when set, and Dispose unhooks the events
 * before disposing the helper and the component.
 */
using System;
using System.Linq;
using Common;
using Common.Component;
using Common.DataManagement;
using Common.Engine;
using RENRORIX.Behaviors;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace RENRORIX.ContentItem
{
	public class TextContentItem : ScreenContentItem
	{
		/// <summary>
		/// Keys for ECHelper registrations; the file watcher uses the literal "FilenameField".
		/// </summary>
		protected const string _TextField = "TextField";
		protected const string _PinchToZoomField = "PinchToZoomField";
		protected const string _PinchToRotateField = "PinchToRotateField";
		/// <summary>
		/// Raw FILENAME value, expanded again each time ProcessFileNameAttr runs.
		/// </summary>
		private string _FilenameAttribute = String.Empty;
		/// <summary>
		/// Absolute path set when FILENAME expands to a plain path; Initialize reads it again.
		/// </summary>
		public string FileName;
		protected TextComponent _TextComponent;
		/// <summary>
		/// Last text pushed from markup, so a resolution that yields the same string does not
		/// reassign Text.
		/// </summary>
		protected string _LastVariableTextValue = String.Empty;
		private string _TextFormatVariable = String.Empty;
		private string _FontStyle = String.Empty;
		private string _FontWeight = String.Empty;
		private string _FontStretch = String.Empty;
		private ItemHelper _ItemHelper;
		/// <summary>
		/// Starts true, so the first ProcessSortedAttributes configures the font even when no font
		/// attribute was given.
		/// </summary>
		protected bool _FontChanged = true;
		protected bool _TextChanged;
		public bool IsMarkupText { get; set; }
		protected string _TextAttribute;
		private string _FontForegroundColorAttribute;
		private string _FontAttribute;
		private string _FontPointSizeAttribute;
		private string _FontSizeAttribute;
		private string _FontAlignmentAttribute;
		private string _FontAutosizeAttribute;
		private string _EffectDataAttribute;

		private string _TextFormatLabelAttribute;
		/// <summary>
		/// Ensures SetNewVariable is subscribed to the component only once.
		/// </summary>
		private bool AttachedVarCallback;

		public TextContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
			: base(gameScreen, parent, notify, mgr)
		{
			IsMarkupText = false;
			_TextComponent = new TextComponent(AttachedScreen, mgr, Scaler as PanelScaler);
		}

		public override IMCPGameComponent GetComponent()
		{
			return _TextComponent;
		}

		public override ParseAttributeStatus Initialize(System.Collections.Concurrent.ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			IsMarkupText = false;
			var Status = base.Initialize(attributelist);
			// A missing file is only logged and leaves the text unchanged. A read result below
			// zero puts the error message into the displayed text.
			if (!String.IsNullOrEmpty(FileName))
			{
				if (File.Exists(FileName))
				{
					if (_TextComponent.Read(FileName) < 0)
					{
						_TextComponent.Text = String.Format("Unable to Read text file: {0}", FileName);
						_Log.Error(String.Format("Unable to Read text file: {0}", FileName));
					}
				}
				else
				{
					_Log.Error(String.Format("TextItem, FileName does not Exist: {0}", FileName));
				}
			}
			// Set even when the file could not be read.
			_TextComponent.Initialized = true;
			return Status;
		}

		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			var Status = ParseAttributeStatus.InvalidAttribute;
			// TEXT passes even when validation fails, so an empty TEXT reaches
			// ProcessSortedAttributes and clears the text.
			if (!ValidAttributeValue(GetType().ToString(), name, attribute) && !"TEXT".Equals(name))
			{
				return Status;
			}

			switch (name)
			{
				case "FILENAME":
					_FilenameAttribute = attribute.Value;
					// Unlike the font attributes, the file is read now; true adds a watcher for
					// variables in the path.
					Status = ProcessFileNameAttr(true);
					break;
				case "FONT":
					_FontAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTSTYLE":
					_FontStyle = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTWEIGHT":
					_FontWeight = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTSTRETCH":
					_FontStretch = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "TEXTFORMATVARIABLE":
					_TextFormatVariable = attribute.Value;
					// Counts as a font change because this value goes to ConfigureFont.
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "TEXT":
					_TextAttribute = attribute.Value;
					_TextChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "MARKUPTEXT":
					bool Output;
					// An unparsable value leaves IsMarkupText unchanged and returns
					// InvalidAttribute.
					if (!Boolean.TryParse(attribute.Value, out Output))
					{
						break;
					}
					_TextChanged = true;
					IsMarkupText = Output;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTFOREGROUNDCOLOR":
					_FontForegroundColorAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "BACKGROUNDCOLOR":
					uint uintOutput;
					// Hex without a prefix, loaded into XNA's packed ABGR layout: "FF0000FF" gives
					// alpha FF, blue 00, green 00, red FF, which is opaque red.
					if (!UInt32.TryParse(attribute.Value, System.Globalization.NumberStyles.HexNumber, null, out uintOutput))
					{
						break;
					}

					var cOutput = new Microsoft.Xna.Framework.Color { PackedValue = uintOutput };
					_TextComponent.BackgroundColor = cOutput;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTSIZE":
					_FontSizeAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTPOINTSIZE":
					_FontPointSizeAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "WRAPTEXT":
					bool Allowed;
					if (!Boolean.TryParse(attribute.Value, out Allowed))
					{
						break;
					}

					_TextComponent.WrapText = Allowed;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "DISPLAYERROR":
					var majorErrors = _Notify.GetMajorErrors();
					var Text = String.Empty;
					if (majorErrors == null || majorErrors.Length == 0)
					{
						Text = "No error strings to display.";
					}
					else
					{
						foreach (var X in majorErrors)
						{
							// Errors are joined with no separator between them.
							Text += X;
						}
					}
					_TextComponent.Text = Text;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTALIGNMENT":
					_FontAlignmentAttribute = attribute.Value.ToUpper();
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "FONTAUTOSIZE":
					_FontAutosizeAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "EFFECTDATA":
					_EffectDataAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "TEXTFORMATLABEL":
					_TextFormatLabelAttribute = attribute.Value;
					_FontChanged = true;
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				default:
					// Unknown names are deferred rather than reported as NOT_PARSED.
					Status = ParseAttributeStatus.DeferedAttributeParsing;
					break;
			}

			return Status;
		}

		private void CreateItemHelper()
		{
			// The helper is built once, and only when the component exists; the font step below
			// uses it.
			if (_TextComponent != null)
			{
				if (_ItemHelper == null)
				{
					_ItemHelper = new ItemHelper(GetComponent(), Variables, DataHelper);
				}
			}
		}

		public void SetNewVariable(string varname, string varvalue, bool persistent)
		{
			if (_BehaviorManager != null && !String.IsNullOrEmpty(varname))
			{
				var sb = new ExecuteScriptBehavior();
				// For varname "Score" with persistent true this builds
				// Player.SetPersistentVariable(Score,<value quoted by QuoteArg>); false drops
				// "Persistent".
				sb.Script = $"Player.Set{(persistent ? "Persistent" : String.Empty)}Variable({varname},{Signage.ScriptStatement.QuoteArg(varvalue)})";
				(_BehaviorManager as BehaviorManager)?.RunBehavior(sb);
			}
		}

		public void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
		{
			ProcessFileNameAttr(false);
		}

		private ParseAttributeStatus ProcessFileNameAttr(bool addWatcher)
		{
			IMCPSystemEventCollection collection;
			IAssetTicket asset = null;
			var Status = ParseAttributeStatus.InvalidAttribute;
			// The filename expands either to an asset ticket, which takes priority, or to a path;
			// collection receives the variables the name depends on.
			var absolutePath = DataHelper.ExpandFile(_FilenameAttribute, ref asset, out collection, false);
			if (asset != null)
			{
				_TextComponent.Read(asset);
				Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
			}
			else if (!String.IsNullOrEmpty(absolutePath))
			{
				FileName = absolutePath;
				if (_TextComponent.Read(absolutePath) < 0)
				{
					_TextComponent.Text = String.Format("Unable to Read text file: {0}", absolutePath);
					_Log.Error(String.Format("Unable to Read text file: {0}", absolutePath));
				}
				else
				{
					Status = ParseAttributeStatus.AttributeSuccessfullyParsed;
				}
			}
			// The watcher is added only on the attribute parse; its callback passes false, so
			// reloads do not register it again.
			if (addWatcher && collection != null && collection.Events.Any())
			{
				_TextComponent.ECHelper.Add("FilenameField", collection, OnFilenameFieldVarCallback);
			}
			return Status;
		}

		protected override void ProcessSortedAttributes()
		{
			base.ProcessSortedAttributes();

			CreateItemHelper();
			// TEXT is ignored whenever FILENAME is set, so the file's content wins.
			if (_TextChanged && (String.IsNullOrEmpty(_FilenameAttribute)))
			{
				if (String.IsNullOrEmpty(_TextAttribute))
				{
					_TextComponent.Text = String.Empty;
				}
				else if (IsMarkupText)
				{
					CheckTextForVariables();
				}
				else
				{
					_TextComponent.Text = _TextAttribute;
				}
			}
			// Cleared even when the text step was skipped, so a later pass does not reapply stale
			// text.
			_TextChanged = false;
			if (_FontChanged)
			{
				_FontChanged = false;
				// All stored font settings go together each time any one changes; those never set
				// arrive as null or empty.
				_ItemHelper.SetDefaultAttributeValues(
					_FontAttribute,
					_FontWeight,
					_FontStyle,
					_FontStretch,
					_FontForegroundColorAttribute,
					_FontSizeAttribute,
					_FontPointSizeAttribute,
					_FontAlignmentAttribute,
					_FontAutosizeAttribute,
					_EffectDataAttribute);
				_ItemHelper.ConfigureFont(_TextFormatVariable, _TextFormatLabelAttribute);
			}

			//hook into the Manager to handle the Keyboard selection clicks 
			var behaviorManager = Manager as BehaviorManager;
			if (behaviorManager != null)
			{
				// Removing before adding leaves exactly one subscription when attributes are
				// processed again.
				if (behaviorManager.ExternallyValidateClickBehavior != null)
				{
					behaviorManager.ExternallyValidateClickBehavior -= IsBehaviorValid;
				}
				behaviorManager.ExternallyValidateClickBehavior += IsBehaviorValid;
			}

			if (!AttachedVarCallback)
			{
				AttachedVarCallback = true;
				_TextComponent.SetNewVariableValue += SetNewVariable;
			}

			if (_TextComponent != null && _TextComponent.Panel != null && Variables != null)
			{
				// Reset on every pass; enabled only when the variable exists and parses as a
				// boolean true.
				_TextComponent.CanPinchAndZoom = false;
				string VariableValue;
				IMCPSystemEvent ecSystemEvt;

				if (Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out VariableValue, out ecSystemEvt))
				{
					// A change watcher is registered only when the variable carries an event.
					if (ecSystemEvt != null)
					{
						IMCPSystemEventCollection ecSystemEvts = new RENRORIXSystemEventCollection();
						ecSystemEvts.Add(ecSystemEvt);
						_TextComponent.ECHelper.Add(_PinchToZoomField, ecSystemEvts, OnPinchToZoomFieldVarCallback);
					}

					var newVal = false;
					if (Boolean.TryParse(VariableValue, out newVal))
					{
						_TextComponent.CanPinchAndZoom = newVal;
					}
				}

				_TextComponent.CanPinchRotate = false;

				if (Variables.TryGet("_ENABLE_PINCH_ROTATION", out VariableValue, out ecSystemEvt))
				{
					if (ecSystemEvt != null)
					{
						IMCPSystemEventCollection ecSystemEvts = new RENRORIXSystemEventCollection();
						ecSystemEvts.Add(ecSystemEvt);
						_TextComponent.ECHelper.Add(_PinchToRotateField, ecSystemEvts, OnCanPinchToRotateCallback);
					}

					var newVal = false;
					if (Boolean.TryParse(VariableValue, out newVal))
					{
						_TextComponent.CanPinchRotate = newVal;
					}
				}
			}
		}

		private void CheckTextForVariables()
		{
			if (IsMarkupText)
			{
				string text = null;
				IMCPSystemEventCollection collection;
				// Resolves variables in the markup; collection lists those whose change should
				// call OnTextFieldVarCallback.
				text = ItemTextResolver.MarkupParser.Value(_TextAttribute, ItemTextResolver, out collection, false);
				if (collection != null && collection.Events.Any())
				{
					_TextComponent.ECHelper.Add(_TextField, collection, OnTextFieldVarCallback);
				}
				if (text == null) return;

				if (string.Equals(text, _LastVariableTextValue)) return;
				_LastVariableTextValue = text;
				_TextComponent.Text = _LastVariableTextValue;
			}
		}

		public void OnTextFieldVarCallback(IMCPSystemEventCollection collection)
		{
			IMCPSystemEventCollection events;
			// The events found here are discarded; the watcher from CheckTextForVariables stays in
			// place.
			var text = ItemTextResolver.MarkupParser.Value(_TextAttribute, ItemTextResolver, out events, false);
			if (!string.Equals(_LastVariableTextValue, text))
			{
				_LastVariableTextValue = text;
				_TextComponent.Text = _LastVariableTextValue;
			}
		}

		public override ParseAttributeStatus ProcessCustomTransition(string effect, System.Collections.Concurrent.ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			return ParseAttributeStatus.DeferedAttributeParsing;
		}

		public override void StatusUpdateFunction(GameComponent gc)
		{
			if (gc is TextComponent)
			{
				// Codes 0 and 1 write an end-of-play log, 2 writes a start log; every code is then
				// passed to the base.
				switch (gc.StatusCode)
				{
					case 0:
					case 1:
						if (LogContentPlay)
						{
							_ProofOfPlayLog.WriteItemEndLog(Name);
						}
						break;
					case 2:
						if (LogContentPlay)
						{
							// Needs both a parent and a grandparent item for their names.
							_ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name, ParentItem.ParentItem.Name);
						}
						break;
					default:
						break;
				}
			}
			base.StatusUpdateFunction(gc);
		}

		private void OnPinchToZoomFieldVarCallback(IMCPSystemEventCollection collection)
		{
			string VariableValue;
			// If the variable is missing or not a boolean, the flag keeps its previous value.
			if (Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out VariableValue))
			{
				var newVal = false;
				if (Boolean.TryParse(VariableValue, out newVal))
				{
					_TextComponent.CanPinchAndZoom = newVal;
				}
			}
		}

		private void OnCanPinchToRotateCallback(IMCPSystemEventCollection collection)
		{
			string VariableValue;
			if (Variables.TryGet("_ENABLE_PINCH_ROTATION", out VariableValue))
			{
				var newVal = false;
				if (Boolean.TryParse(VariableValue, out newVal))
				{
					_TextComponent.CanPinchRotate = newVal;
				}
			}
		}

		public bool IsBehaviorValid(InteractiveClickBehavior behavior)
		{
			var behaviorValid = true;
			// The click proceeds (true) unless its arguments contain the keyboard key; then it is
			// consumed and a keyboard is opened instead.
			if (behavior != null && behavior.Arguments != null && behavior.Arguments.Pairs != null &&
				behavior.Arguments.Pairs.Count > 0)
			{
				if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTDISPLAYSKEYBOARD"))
				{
					behaviorValid = false;
					var Displaykeyboard = false;
					var isSecure = false;
					var fieldValue = String.Empty;
					var persistent = false;
					var clearTextOnEdit = false;
					var hintText = String.Empty;
					var keyboardtype = KeyboardTypes.DefaultInputType;

					// Options that are absent or fail to parse keep the defaults set above.
					Boolean.TryParse(behavior.Arguments.Pairs["_FWITEXTDISPLAYSKEYBOARD"], out Displaykeyboard);

					if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTISSECURE"))
					{
						Boolean.TryParse(behavior.Arguments.Pairs["_FWITEXTISSECURE"], out isSecure);
					}

					if (behavior.Arguments.Pairs.ContainsKey("_FWIFIELDVALUENAME"))
					{
						fieldValue = behavior.Arguments.Pairs["_FWIFIELDVALUENAME"];
					}

					if (behavior.Arguments.Pairs.ContainsKey("_FWIFIELDVALUEPERSISTENT"))
					{
						Boolean.TryParse(behavior.Arguments.Pairs["_FWIFIELDVALUEPERSISTENT"], out persistent);
					}

					if (behavior.Arguments.Pairs.ContainsKey("_FWICLEARTEXTONEDIT"))
					{
						Boolean.TryParse(behavior.Arguments.Pairs["_FWICLEARTEXTONEDIT"], out clearTextOnEdit);
					}

					if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTHINT"))
					{
						hintText = behavior.Arguments.Pairs["_FWITEXTHINT"];
					}

					if (behavior.Arguments.Pairs.ContainsKey("_FWIINPUTTYPE"))
					{
						// Accepts a KeyboardTypes member name or a number; matching is
						// case-sensitive.
						Enum.TryParse(behavior.Arguments.Pairs["_FWIINPUTTYPE"], out keyboardtype);
					}
					if (_TextComponent != null)
					{
						_TextComponent.SetupKeyboard(Displaykeyboard, isSecure, fieldValue, persistent, clearTextOnEdit, hintText, keyboardtype);
						// ShowKeyboard is called whatever the parsed display flag was; that flag
						// is only passed to SetupKeyboard.
						_TextComponent.ShowKeyboard();
					}
				}
			}
			return behaviorValid;
		}

		public override byte Alpha
		{
			get { return base.Alpha; }
			// Assignments are ignored, so fades that set Alpha leave this item's base value as it
			// was.
			set { /*no-op*/ }
		}

		public override void Dispose()
		{
			if (_TextComponent != null)
			{
				// Unsubscribes before the component is disposed, so it cannot call back into this
				// item.
				_TextComponent.SetNewVariableValue -= SetNewVariable;
			}
			_ItemHelper?.Dispose();
			_ItemHelper = null;
			_TextComponent?.Dispose();
			_TextComponent = null;
			base.Dispose();
		}

		public override bool SetArgument(string name, string value)
		{
			// Without a panel the argument is reported as handled without being passed on.
			if (_TextComponent != null && _TextComponent.Panel != null)
			{
				return _TextComponent.PassPinchZoomArgument(name, value);
			}
			return true;
		}
	}
}
