/*
 * Shows a tutorial form for a recommended quest, driven by a config dictionary looked up from the
 * quest's Id. AddForm subscribes the close, force-close and OK callbacks, registers the form and
 * calls InitForm, which applies the config, shows the form and fills in the message. On OK the
 * same dictionary sets class, action and form/widget highlighting on the map view, can search for
 * an object to highlight and move the camera to it, and removes the builder tool's child tool.
 * Either close path destroys the tool, and RemoveAllForms detaches the same handlers.
 */
using System.Collections.Generic;
using PureGUI;

public class RecommendedAchDialogsTool : ToolBase
{
	/// <summary>
	/// Keys read from the config dictionary when OK is pressed.
	/// </summary>
	public const string ArrowClassIdParamName = "arrow_class_id";
	public const string ArrowActionParamName = "arrow_action";
	public const string ShouldMoveToObjParamName = "move_to_obj";
	public const string MaxLevelParamName = "max_level";
	public const string ArrowFormsAndWidgetsParamName = "forms_and_widgets";

	private QuestDetails _recommended;
	/// <summary>
	/// Loaded in InitForm and reused by OnOkHandler; it stays null with no quest or no config, and
	/// then OK only destroys the tool.
	/// </summary>
	private Dictionary<string, object> _params;
	
	public RecommendedAchDialogsTool(MapView view, QuestDetails recommended) : base(view)
	{
		CameraCallbacksHere = true;
		_recommended = recommended;
	}
	
	protected override void Initialize() {}
	
	protected override void UnsubscribeToEvents() {}

	public override void AddForm(string type)
	{
		if (type == typeof(FormTutorial).Name)
		{
			var form = GUIBehaviour.Instance.FindForm<FormTutorial>();
			form.OnCloseClickedCallback   += OnCloseHandler;
			form.OnForceCloseClickedCallback += OnCloseHandler;

			form.OnOkCallback += OnOkHandler;
			
			// InitForm looks the form up with FindForm, so it is registered first.
			Forms.Add(form);
			InitForm();
		}
	}
	
	public override void AddAllForms()
	{
		AddForm(typeof(FormTutorial).Name);
	}

	public override void RemoveAllForms()
	{
		var form = FindForm<FormTutorial>();
		if (null != form)
		{
			form.OnCloseClickedCallback   -= OnCloseHandler;
			form.OnForceCloseClickedCallback -= OnCloseHandler;
			
			form.OnOkCallback -= OnOkHandler;
		}
	}
	
	private void InitForm()
	{
		// Each early return leaves the form unshown.
		if (null == _recommended)
		{
			return;
		}
		
		_params = LibProcessor.GetConfigRecAchDialogByCode(_recommended.Id);
		if (null == _params)
		{
			return;
		}

		var form = FindForm<FormTutorial>();
		if (form == null)
		{
			return;
		}
		
		form.ApplyParams(_params);
		ShowForm(form);

		// The config's "description" entry, or an empty key if absent, is localized and used as a
		// format string with the quest description as {0}; e.g. "Goal: {0}" with "Build a mine"
		// gives "Goal: Build a mine".
		var msg = string.Format(L10N.GetLocalizedL10NInfo(DictionaryUtils.GetValueOrDefault<string,object>(_params, "description", string.Empty).ToString(), false), _recommended.Description);
		form.SetMessage(msg);
	}

	private void OnCloseHandler(PureForm form)
	{
		Destroy();
	}
	
	private void OnOkHandler(string className, Dictionary<string, object> params_)
	{
		var builderTool = View.ActiveTool as MainBuilderTool;
		if (null == _params || null == builderTool)
		{
			Destroy();
			return;
		}

		// Defaults are class id -1, an empty action, move-to-object true and max level false; the
		// casts expect an int and bools, and a forms/widgets entry that is not a Dictionary
		// becomes null.
		var classId = (int)DictionaryUtils.GetValueOrDefault<string, object>(_params, ArrowClassIdParamName, -1);
		var action = DictionaryUtils.GetValueOrDefault<string, object>(_params, ArrowActionParamName, string.Empty).ToString();
		var moveToObj = (bool)DictionaryUtils.GetValueOrDefault<string, object>(_params, ShouldMoveToObjParamName, true);
		var formsAndWidgets = DictionaryUtils.GetValueOrDefault<string, object>(_params, ArrowFormsAndWidgetsParamName, string.Empty) as Dictionary<string, object>;
		
		// Clearing first keeps a previous highlight from mixing with the new one.
		View.ResetHighlightClassAndAction();
		View.SetHighlightClassAndAction(classId, action);
		View.SetHighlightFormsWidgets(formsAndWidgets);
		if (moveToObj)
		{
			View.SearchObjectToHighlight(true, (bool)DictionaryUtils.GetValueOrDefault<string, object>(_params, MaxLevelParamName, false));
		}
		View.FormMessageForBeginnersShowed = true;
		builderTool.RemoveChildTool();
		// The camera moves only if a target object was set, for example by the search above.
		if (View.TargetObj != null)
		{
			View.MoveCameraToBeginnersHelpObject();
		}
	}
	
	protected override void OnCloseMessage()
	{
		Destroy();
	}
}
