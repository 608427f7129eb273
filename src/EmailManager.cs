/*
 * Sends a support email on Android with the app's logs attached. composeZenDeskSupportEmail stores
 * an optional JPEG as base64 and then calls createEncryptedB64Logs. That method joins the logs and
 * screenshot, waits for the cipher, gzips the text, base64-encodes it, encrypts it and
 * base64-encodes it again. composeEmail then hands the result to a Java helper as the attachment.
 */
using System;
using UnityEngine;
using System.Text;

public class EmailManager : MonoSingleton<EmailManager>
{
	private string _tex64 = string.Empty;

	public void composeEmail(string to, string subject, string body, string attachment, string title)
	{
		// attachment must be non-null, since its Length is read for this log line.
		fxLog.Debug(this, string.Format("Composing email. To: {0}, Subject: {1}, Body: {2}, Attachment size:{3}", to, subject, body, attachment.Length));

		using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
		{
			if (klass != null)
			{
				using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance"))
				{
					if (instance != null)
					{
						// The Java method takes the title first, ahead of the recipient.
						instance.Call("composeEmail", title, to, subject, body, attachment);
					}
					else
					{
						fxLog.Error(new Exception("instance is null!"));
					}
				}
			}
			else
			{
				fxLog.Error(new Exception("klass is null!"));
			}
		}
	}
	
	private void createEncryptedB64Logs(Action<string> cb)
	{
		var logs = new StringBuilder();

		foreach (var log in fxLogHolder.Logs())
		{
			logs.Append(log + "\n");
		}

		if (_tex64 != string.Empty)
		{
			logs.Append("----SCREENSHOT----\n");
			logs.Append(_tex64 + "\n");
		}

		MonoSingleton<ProtocolCipher>.instance.waitForProtocolOrExecuteImmediately(() => {
			MonoSingleton<GZipHelper>.get.Compress(Encoding.UTF8.GetBytes(logs.ToString()), res => {
				MonoSingleton<ProtocolCipher>.instance.Encrypt(Convert.ToBase64String(res), obj => cb(Convert.ToBase64String(obj))); 
			}, true); 
		});
	}

	public void composeZenDeskSupportEmail(byte[] _jpg = null, Action cb = null)
	{
		try
		{
			// Reset on every call so a screenshot from an earlier email is not attached again.
			_tex64 = string.Empty;
			
			if (_jpg != null)
			{
				_tex64 = Convert.ToBase64String(_jpg);
			}

			var timer = Time.realtimeSinceStartup;
			
			createEncryptedB64Logs(logs => {
				MonoSingleton<EmailManager>.get.composeEmail("support@helpdesk.example", string.Format("Galaxy Control issue ({0})", BuildSettings.VERSION), GlobalConstants.ShareStrings.SendIssueEmailDialogBody, logs, GlobalConstants.ShareStrings.SendIssueEmailDialogTitle);

				if (cb != null) { 
					cb(); 
				} 
			});
		}
		catch(Exception ex)
		{
			fxLog.Error(ex);
			// The callback runs after composing, and also when an exception is caught here.
			if (cb != null) { 
				cb(); 
			} 
		}
	}
}
