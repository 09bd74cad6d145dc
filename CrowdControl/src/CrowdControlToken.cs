/*
 * Wraps a JWT-style token string: the constructor decodes the middle dot-separated segment as
 * base64url JSON into AppTokenData and throws when decoding fails or the token has already
 * expired. The properties then read claims from that data, and ExpiresIn and IsExpired compare its
 * exp value, in Unix seconds, with the current UTC time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CrowdControl
{
	public class CrowdControlToken
	{
		private string _token;

		private AppTokenData tokenData;

		public CrowdControlToken(string tokenString)
		{
			_token = tokenString;
			if (!parseToken())
				throw new ArgumentException("Not a valid CCToken string");
		}

		public override string ToString() => _token;

		public bool HasScope(string scope)
		{
			return tokenData.app.scopes.Contains(scope);
		}

		/// <summary>
		/// A token with no pack list or an empty one is allowed any pack; otherwise the pack must
		/// be listed.
		/// </summary>
		public bool CanUsePack(string gamePackID)
		{
			if (tokenData.app.packs != null && tokenData.app.packs.Count > 0)
				return tokenData.app.packs.Contains(gamePackID);
			else
				return true;
		}

		public string ccUID
		{
			get
			{
				return tokenData.ccUID;
			}
		}

		public string UserName
		{
			get
			{
				return tokenData.name;
			}
		}

		public string ProfileType
		{
			get
			{
				return tokenData.profileType;
			}
		}

		public string OriginID
		{
			get
			{
				return tokenData.originID;
			}
		}

		public bool IsExpired
		{
			get
			{
				return (tokenData.exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			}
		}

		/// <summary>
		/// Clamped at zero, e.g. exp 1000 seconds ahead gives 1000 and any past exp gives 0.
		/// </summary>
		public long ExpiresIn
		{
			get
			{
				return Math.Max(tokenData.exp - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0);
			}
		}

		public string jti
		{
			get
			{
				return tokenData.jti;
			}
		}

		private bool parseToken()
		{
			try
			{
				var tokenParts = _token.Split(new char[] { '.' });
				// A string without a dot yields an empty payload, which decodes to an empty JSON
				// string and a null tokenData, so parsing returns false.
				var payload = tokenParts.Length > 1 ? tokenParts[1] : string.Empty;
				payload = payload.Replace('-', '+').Replace('_', '/');

				// Fix Base64 padding if necessary
				int mod4 = payload.Length % 4;
				if (mod4 > 0)
				{
					payload += new string('=', 4 - mod4);
				}

				var data = Convert.FromBase64String(payload);
				var decodedString = System.Text.Encoding.UTF8.GetString(data);
				tokenData = JsonConvert.DeserializeObject<AppTokenData>(decodedString);

				if (tokenData == null) return false;
				if (IsExpired) return false;

				return true;

			}
			catch (Exception)
			{
				// On any decoding or JSON error both fields are cleared and the constructor
				// throws.
				_token = null;
				tokenData = null;
				return false;
			}
		}

	}
	public class AppTokenData
	{
		public string jti { get; set; }
		public string ccUID { get; set; }
		public string originID { get; set; }
		public string profileType { get; set; }
		public string name { get; set; }
		public List<string> roles { get; set; }
		public AppTokenDetails app { get; set; }
		public long exp { get; set; }
		public string ver { get; set; }
		public string type = "user";
	}
	public class AppTokenDetails
	{
		public string appID { get; set; }
		public List<string> scopes { get; set; }
		public List<string> packs { get; set; }
	}
}
