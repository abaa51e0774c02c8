using System.IO;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using _Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace Mimetia.VisioTask.OutlookInterop
{
	public class OutlookItemWrapper
	{
		
	}

	public class MailItemWrapper : OutlookItemWrapper
	{
		private MailItem m_outlookMailItem;
		private SafeMailItem m_safeMailItem;

		/// <summary>
		/// Assigning Item binds the Redemption wrapper to this Outlook item. The sender, both
		/// bodies and the named fields below are read through it.
		/// </summary>
		public MailItemWrapper(MailItem outlookMailItem, SafeMailItem safeMailItem)
		{
			m_outlookMailItem = outlookMailItem;
			m_safeMailItem = safeMailItem;
			m_safeMailItem.Item = m_outlookMailItem;
		}

		/// <summary>
		/// Returns null when the header is absent, so callers can skip it.
		/// </summary>
		private string GetExtraHeaderValue(string strHeaderName)
		{
			int nId;
			object varFieldValue;
			string strFieldValue;

			// Resolves the header name within the custom header property set into a property tag.
			nId = m_safeMailItem.GetIDsFromNames(OutlookAPI.CustomHeaderFieldsGUID, strHeaderName);

			// 0x001E PT_STRING8
			// 0x001F PT_UNICODE
			nId |= 0x001E | 0x001F;

			varFieldValue = m_safeMailItem.Fields[nId];
			// A missing or non-string value gives null.
			strFieldValue = varFieldValue as string;

			return strFieldValue;
		}

		public void WriteAsText(TextWriter writer)
		{
			writer.WriteLine("EntryID: {0}", m_outlookMailItem.EntryID);
			writer.WriteLine("ReceivedTime: {0}", m_outlookMailItem.ReceivedTime);
			writer.WriteLine("SenderEmailAddress: {0}", m_safeMailItem.SenderEmailAddress);
			writer.WriteLine("Subject: {0}", m_outlookMailItem.Subject);

			if (m_outlookMailItem.Attachments != null)
			{
				int nCount;

				// Outlook collections are 1-based, hence Attachments[i + 1] below.
				nCount = m_outlookMailItem.Attachments.Count;

				if (nCount > 0)
				{
					writer.WriteLine("Contains {0} attacments:", nCount);

					for (int i = 0; i < nCount; ++i)
					{
						writer.WriteLine("\t{0} (Size: {1} bytes)", m_outlookMailItem.Attachments[i + 1].DisplayName, m_outlookMailItem.Attachments[i + 1].Size);
					}
				}
			}

			string headerValue;

			// Each routing header line is written only when the header is present.
			headerValue = GetExtraHeaderValue("x-pdm-origin-area-id");
			if (headerValue != null)
			{
				writer.WriteLine("x-pdm-origin-area-id: {0}", headerValue);
			}

			headerValue = GetExtraHeaderValue("x-pdm-mailid");
			if (headerValue != null)
			{
				writer.WriteLine("x-pdm-mailid: {0}", headerValue);
			}

			headerValue = GetExtraHeaderValue("x-pdm-forward-on");
			if (headerValue != null)
			{
				writer.WriteLine("x-pdm-forward-on: {0}", headerValue);
			}

			headerValue = GetExtraHeaderValue("x-pdm-reply-on");
			if (headerValue != null)
			{
				writer.WriteLine("x-pdm-reply-on: {0}", headerValue);
			}

			writer.WriteLine("--------------------------------------------------------------------------------");
			writer.WriteLine("Message body in plain text");
			writer.WriteLine("");
			writer.WriteLine(m_safeMailItem.Body);

			writer.WriteLine("--------------------------------------------------------------------------------");
			writer.WriteLine("Message body in HTML");
			writer.WriteLine("");
			writer.WriteLine(m_safeMailItem.HTMLBody);
		}
	}
}
