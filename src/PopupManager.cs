/*
 * Keeps a static queue of popup parameters and shows them one at a time. ShowNextPopup takes the
 * next entry, picks a form by popup type, records it as CurrentPopup and subscribes itself to that
 * form's OnClosed, so closing one popup shows the next. The Is* helpers report whether the current
 * popup is open, matching its exact runtime type when a kind is asked for.
 */
using System.Collections.Generic;

public class PopupManager
{
	private static PopupInterface _currentPopup = null;
	public static PopupInterface CurrentPopup
	{
		get { return _currentPopup; }
		set { _currentPopup = value; }
	}
	private static Queue<PopupParameters> popups = new Queue<PopupParameters>();

	public static void ShowPopups (PopupParameters[] parameters)
	{
		// Display starts only when the queue was empty and no popup is open. Otherwise the open popup's close event
		// moves the chain on. An empty array queues nothing.
		bool isEmpty = popups.Count == 0 && !IsAnyPopupActive();
		for (int i = 0; i < parameters.Length; ++i)
		{
			popups.Enqueue(parameters[i]);
		}
		if (isEmpty)
		{
			ShowNextPopup(null);
		}
	}

	private static void ShowNextPopup(PopupInterface sender)
	{
		if (sender != null)
		{
			// The closed popup is unsubscribed and cleared before the next entry is taken, so the
			// same form never holds two handlers when it shows the next entry.
			sender.OnClosed -= new OnPopupClosed(ShowNextPopup);
			CurrentPopup = null;
		}
		if (popups.Count == 0)
		{
			return;
		}
		PopupParameters parameters = popups.Dequeue();
		if (parameters.show_preloader)
		{
			MonoSingleton<App>.get.DisableBlurScreen();
			MonoSingleton<App>.get.ShowFormPreloader();
		}

		PopupInterface popup;
		string popupType = GetPopupType(parameters);

		// Unknown types fall back to the custom window, as does a missing type.
		switch (popupType)
		{
			case "custom":
				popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormCustomWindow>();
				break;
			case "info":
				popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormPopup>();
				break;
			case "warning":
				popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormPopupWarning>();
				break;
			default:
				popup = MonoSingleton<GUIBehaviour>.get.FindForm<FormCustomWindow>();
				break;
		}
		
		if (popup != null)
		{
			CurrentPopup = popup;
			// A warning popup hides the preloader even if show_preloader turned it on.
			if (popup.GetType() == typeof(FormPopupWarning))
			{
				MonoSingleton<App>.get.HidePreloader();
			}
			popup.OnClosed += ShowNextPopup;
			MonoSingleton<App>.get.ShowPopup(parameters, popup);
		}
	}

	private static string GetPopupType(PopupParameters pp)
	{
		if (string.IsNullOrEmpty(pp.popup_type))
			return "custom"; // use "custom" popup when no popup_type is given
		return pp.popup_type;
	}

	public static bool IsAnyPopupActive()
	{
		if (CurrentPopup == null) 
		{
			return false;
		}
		return CurrentPopup.IsActive();
	}

	public static bool IsWarningPopupActive()
	{
		if (CurrentPopup == null)
		{
			return false;
		}
		return (CurrentPopup.GetType() == typeof(FormPopupWarning) && CurrentPopup.IsActive());
	}

	public static bool IsInfoPopupActive()
	{
		if (CurrentPopup == null)
		{
			return false;
		}
		return (CurrentPopup.GetType() == typeof(FormPopup) && CurrentPopup.IsActive());
	}

	public static bool CloseCurrentPopup()
	{
		if (CurrentPopup == null) 
		{
			return false;
		}
		CurrentPopup.ClosePopup();
		return true;
	}
}
