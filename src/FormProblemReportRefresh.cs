/*
 * Shows server errors one at a time in a dialog, or a single default error. InitErrors consumes
 * the given list from the front and skips entries marked ignore. Each click on the refresh button
 * shows the next entry until none remain, and then the dialog hides. The report button, shown only
 * for the default error, hides the dialog, restarts the app and opens a support email.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;

public class FormProblemReportRefresh : PureForm
{
	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget ReportButtonTextSprite;
	public PureFXFLabelWidget RefreshButtonTextSprite;

	public PureButton ReportButton;
	public PureButton RefreshButton;

	public int OnlyButtonX;
	public int RightButtonX;

	[HideInInspector]public string MessageText = string.Empty;
	[HideInInspector]public string MessageTitle = string.Empty;
	[HideInInspector]public string RefreshButtonText = string.Empty;
	[HideInInspector]public string ReportButtonText = string.Empty;

	public CallbackForm OkCallback;

	/// <summary>
	/// This is the list passed to InitErrors itself, which shrinks as its entries are shown.
	/// </summary>
	private List<SyncData.SystemResponse.Errors> _errors;

	public void InitErrors(List<SyncData.SystemResponse.Errors> errors)
	{
		_errors = errors;
		DequeueNextError();
	}

	public void InitDefaultError()
	{
		_errors = null;
		UpdateStrings(
			GlobalConstants.FormProblemReportRefreshConstants.Title,
			GlobalConstants.FormProblemReportRefreshConstants.Message,
			GlobalConstants.DialogStrings.Ok,
			GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText,
			false);
		UpdateWidgets();
	}

	/// <summary>
	/// The third argument becomes the refresh button's label and the fourth the report button's.
	/// With the report button hidden, the refresh button moves to OnlyButtonX; otherwise it moves
	/// to RightButtonX.
	/// </summary>
	private void UpdateStrings(string title, string message, string reportButton, string refreshButton, bool hideReportButton)
	{
		MessageTitle = title;
		MessageText = message;
		RefreshButtonText = reportButton;
		ReportButtonText = refreshButton;
		ReportButton.Active = !hideReportButton;

		if (hideReportButton)
			RefreshButton.Transform.X = OnlyButtonX;
		else
			RefreshButton.Transform.X = RightButtonX;

		RefreshButton.Transform.UpdateTransform ();
	}

	private void DequeueNextError()
	{
		// A null or empty list goes through the refresh handler, which hides the form.
		if (_errors == null || _errors.Count == 0)
		{
			ButtonRefreshClicked_PureMessage(this);
			return;
		}

		var error = _errors[0];
		_errors.RemoveAt(0);
		if (error.ignore)
		{
			DequeueNextError();
			return;
		}

		// Falls back to the generic message when the code has no localized text.
		var localizedError = L10N.GetLocalizedL10NInfo(error.message_code);
		if (string.IsNullOrEmpty(localizedError))
			localizedError = GlobalConstants.FormProblemReportRefreshConstants.Message;

		// The refresh button reads Next while errors remain after this one and Ok on the last one.
		UpdateStrings(
			GlobalConstants.FormProblemReportRefreshConstants.Title,
			localizedError,
			_errors.Count > 0 ? GlobalConstants.DialogStrings.Next : GlobalConstants.DialogStrings.Ok,
			GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText,
			true);

		UpdateWidgets();
	}

	public override void UpdateWidgets()
	{
		TitleTextSprite.Text = MessageTitle;
		MessageTextSprite.Text = MessageText;
		RefreshButtonTextSprite.Text = RefreshButtonText;
		ReportButtonTextSprite.Text = ReportButtonText;
	}

	private void ButtonReportClicked_PureMessage(object sender)
	{
		Widget.Active = false;
		MonoSingleton<App>.get.RestartApp(false);
		MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail (null);
	}

	private void ButtonRefreshClicked_PureMessage(object sender)
	{
		if (_errors == null || _errors.Count == 0)
		{
			Widget.Active = false;
		}
		else
		{
			DequeueNextError();
		}
	}
}
