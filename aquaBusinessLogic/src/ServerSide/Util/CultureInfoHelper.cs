/*
 * Resolves a CultureInfo from a culture name and falls back to the current thread's culture.
 */
using System;
using System.Globalization;
using System.Threading;

namespace aqua.BusinessLogic.ServerSide.Util
{
	public class CultureInfoHelper
	{
		public static CultureInfo GetCulture(string _cultureName)
		{
			var cultureInfo = Thread.CurrentThread.CurrentCulture;
			//If culture is not set somehow, use client culture
			if (_cultureName != null)
			{
				// An unknown name is not caught here, so the exception from GetCultureInfo reaches
				// the caller.
				cultureInfo = CultureInfo.GetCultureInfo(_cultureName);
			}
			return cultureInfo;
		}

		public static CultureInfo GetCulture(string _cultureName, string _defaultCultureName)
		{
			CultureInfo cultureInfo = null;

			if (_cultureName != null)
			{
				try
				{
					cultureInfo = CultureInfo.GetCultureInfo(_cultureName);
				}
				catch (ArgumentException)
				{
				}
			}

			// Invalid names are swallowed by the catch blocks, so a bad name falls through to the
			// default name and then to the thread culture.
			if (cultureInfo == null && _defaultCultureName != null)
			{
				try
				{
					cultureInfo = CultureInfo.GetCultureInfo(_defaultCultureName);
				}
				catch (ArgumentException)
				{
				}
			}

			//If culture is not set somehow, use server culture
			if (cultureInfo == null)
			{
				cultureInfo = Thread.CurrentThread.CurrentCulture;
			}

			return cultureInfo;
		}
	}
}
