/*
 * Event data holding a success flag and domain, user and password strings, all settable by whoever
 * raises or handles the event.
 */
using System;

namespace SuiteCRMClient
{
	public class LoggedInEventArgs: EventArgs
	{
        /// <summary>
		/// Constructor
		/// </summary>
		public LoggedInEventArgs()
		{
		}
		/// <summary>
		/// Stays false unless explicitly set.
		/// </summary>
		private bool _success;
		public bool Success
		{
			get	{return _success;}
			set	{ _success = value;	}
		}
		private string _domain;
		public string Domain
		{
			get	{return _domain;}
			set	{ _domain = value;	}
		}
		private string _user;
		public string User
		{
			get	{return _user;}
			set	{ _user = value;	}
		}
		private string _password;
		public string Password
		{
			get	{return _password;}
			set	{ _password = value;	}
		}
	}
}
