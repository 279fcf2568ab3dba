/*
 * Parses a web-view callback URL into its scheme, path and decoded query arguments. Also exposes
 * the screen size through static properties.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public struct UniWebViewMessage {
	#region Property
	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }
	#endregion
	
	public UniWebViewMessage(string rawMessage) : this() {
		this.rawMessage = rawMessage;
		string[] components = rawMessage.Split(new string[]{"://"}, StringSplitOptions.None);
		if (components.Length >= 2) {
			this.scheme = components[0];
			
			string rawPath = string.Empty;
			for (int i = 1; i < components.Length; i++) {
				// Any further "://" pieces are joined with the separator dropped.
				rawPath += components[i];
			}
			
			string[] pathAndQuery = rawPath.Split("?"[0]);
			this.path = pathAndQuery[0].TrimEnd("/"[0]);
			this.args = new Dictionary<string, string>();
			if (pathAndQuery.Length > 1) {
				string[] parts = pathAndQuery[1].Split("&"[0]);
				foreach (string part in parts) {
					// Pairs without '=' are skipped, text after a second '=' is lost, and a
					// repeated key keeps its last value.
					string[] p = part.Split("="[0]);
					if (p.Length > 1) {
						this.args[p[0]] = WWW.UnEscapeURL(p[1]);
					}
				}
			}
		}
		else {
			Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}
}

public class UniWebViewHelper {
	public static int screenHeight {
		get {
			return Screen.height;
		}
	}
	
	public static int screenWidth {
		get {
			return Screen.width;
		}
	}
}
