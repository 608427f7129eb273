using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a static list of breadcrumb action names read from the breadcrumb config entry's actions
/// array; each init clears the list first, so lookup exceptions are logged and leave it empty.
/// </summary>
public static class Breadcrumb {
	private static List<string> _breadcrumbActions = new List<string>();
	public static List<string> BreadcrumbActions {
		get { return _breadcrumbActions; }
	}
	
	public static void InitBreadcrumbActions() {
		try {
			_breadcrumbActions.Clear();
            var actionArr = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("breadcrumb")["actions"] as string[];
			if (null != actionArr) {
				_breadcrumbActions.AddRange(actionArr);
			}
		} catch (Exception ex) {
			fxLog.Error(ex);
		}
	}
}
