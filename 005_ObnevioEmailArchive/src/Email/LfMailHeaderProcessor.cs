/*
 * Applies a parsed header dictionary to an LfMailMessage by switching on each lower-cased header
 * name. It returns a flags value of LfMailParserErrorObjs marking every header that failed to
 * parse. Structured headers are parsed with GeneralEmailHeaderParser, EncodedWord,
 * LfContentDisposition, LfContentTypeParser and LfMailMimeHeaderParser. On failure the raw text is
 * usually stored instead, so the value is kept and only a flag is raised. After the loop,
 * X-Receiver and X-Sender fill in a missing To and From. SetContentTypeFields reads the parent
 * part's content type, so Parent must be set before headers are applied for a multipart/digest
 * child to get its default.
 */
using Obnevio.EmailArchive.Email.Model;
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email
{
  public class LfMailHeaderProcessor
  {
    private static char[] BracketChars = new char[] { '(', ')' };
    private static char[] CommaChars = new char[] { ',' };

    /// <summary>
    /// Each entry holds every value seen for one header name. Most cases read only Value[0], so
    /// each list needs at least one element, while comments, keywords and the optional headers use
    /// all values.
    /// </summary>
    public LfMailParserErrorObjs SetHeaderFields(LfMailMessage message, Dictionary<string, List<string>> headers)
    {
      var errors = LfMailParserErrorObjs.None;

      foreach (var file in headers)
      {
        // The switch compares the lower-cased name, but OptionalHeaders is keyed by file.Key with
        // its original casing.
        switch (file.Key.ToLower())
        {
          case "bcc":
            // Address headers append to the message's existing lists. On failure,
            // ConstructAddressList still returns the raw text as one mailbox, so only the error
            // flag marks the problem.
            var bccAddressList = ConstructAddressList(file.Value[0], out var bccSuccess);
            message.Bcc.AddRange(bccAddressList);
            if (!bccSuccess)
            {
              errors |= LfMailParserErrorObjs.BCC;
            }
            break;
          case "cc":
            var ccAddressList = ConstructAddressList(file.Value[0], out var ccSuccess);
            message.Cc.AddRange(ccAddressList);
            if (!ccSuccess)
            {
              errors |= LfMailParserErrorObjs.CC;
            }
            break;
          case "content-description":
            // A decoded description is trimmed; the raw fallback is stored untrimmed.
            if (EncodedWord.Parse(file.Value[0], out var res))
            {
              message.ContentDescription = res.Trim();
            }
            else
            {
              message.ContentDescription = file.Value[0];
              errors |= LfMailParserErrorObjs.ContentDescription;
            }
            break;
          case "content-disposition":
            // On failure an empty LfContentDisposition is stored, so the property is set even when
            // parsing fails.
            if (LfContentDisposition.TryParse(file.Value[0], out var contentDisposition))
            {
              message.ContentDisposition = contentDisposition;
            }
            else
            {
              message.ContentDisposition = new LfContentDisposition();
              errors |= LfMailParserErrorObjs.ContentDisposition;
            }
            break;
          case "content-id":
            // Parsed ids are joined with single spaces. On failure the list holds the raw header
            // text, which then becomes ContentID. An empty list leaves any earlier value in place.
            var contentIdList = ConstructMsgIdList(file.Value[0], out var succeed);
            if(contentIdList.Count > 0)
            {
              message.ContentID = String.Join(" ", contentIdList);
            }                     
            if (!succeed)
            {
              errors |= LfMailParserErrorObjs.ContentId;
            }
            break;
          case "content-transfer-encoding":
            // The raw encoding text is kept alongside the enum so unknown encodings are not lost.
            message.TransferType = file.Value[0];
            message.ContentTransferEncoding = this.ConvertToTransferEncoding(file.Value[0]);
            break;
          case "content-type":
            SetContentTypeFields(message, file.Value[0]);
            break;
          case "date":
            if (GeneralEmailHeaderParser.TryParseDateTime(file.Value[0], out var date))
            {
              message.DeliveryDate = date;
            }
            else
            {
              // An unparsable Date header stores MinValue and raises the DeliveryDate flag.
              message.DeliveryDate = DateTime.MinValue;
              errors |= LfMailParserErrorObjs.DeliveryDate;
            }
            break;
          case "delivered-to":
            message.DeliveredTo = file.Value[0];
            break;
          case "from":
            // From is assigned rather than appended, so the last matching entry wins.
            message.From = ConstructAddressList(file.Value[0], out var fromSuccess);
            if (!fromSuccess)
            {
              errors |= LfMailParserErrorObjs.From;
            }
            break;
          case "message-id":
            var messageIDs = ConstructMsgIdList(file.Value[0], out var messageIDsSuccess);
            if (!messageIDsSuccess)
            {
              errors |= LfMailParserErrorObjs.MessageId;
            }
            if(messageIDs.Count > 0)
            {
              message.MessageId = String.Join(" ", messageIDs);
            }  
            break;
          case "mime-version":
            // GetMimeVersion returns true with the input unchanged for an empty value. The raw
            // text is also the fallback on failure.
            if (LfMailMimeHeaderParser.GetMimeVersion(file.Value[0], out var mimeVersion))
            {
              message.MimeVersion = mimeVersion;
            }
            else
            {
              message.MimeVersion = file.Value[0];
              errors |= LfMailParserErrorObjs.MimeVersion;
            }
            break;
          case "sender":
            var senderAddressList = ConstructAddressList(file.Value[0], out var senderSuccess);
            if (!senderSuccess)
            {
              errors |= LfMailParserErrorObjs.Sender;
            }
            // A single address becomes Sender. When several addresses are parsed, the whole raw
            // header is stored as one mailbox instead. An empty list leaves Sender unchanged.
            if (senderAddressList.Count == 1)
            {
              message.Sender = senderAddressList[0];
            }
            else if (senderAddressList.Count > 1)
            {
              message.Sender = new AddressWrapper() { GroupName = string.Empty, MailBoxList = new List<MailBoxWrapper>() { new MailBoxWrapper() { DisplayName = string.Empty, EmailAddress = file.Value[0] } } };
            }
            break;
          case "subject":
            // The decoded subject is stored untrimmed, unlike the content description.
            if (EncodedWord.Parse(file.Value[0], out var subject))
            {
              message.Subject = subject;
            }
            else
            {
              message.Subject = file.Value[0];
              errors |= LfMailParserErrorObjs.Subject;
            }
            break;
          case "reply-to":
            message.ReplyToList.AddRange(ConstructAddressList(file.Value[0], out var replyToSuccess));
            if (!replyToSuccess)
            {
              errors |= LfMailParserErrorObjs.ReplyTo;
            }
            break;
          case "to":
            message.To.AddRange(ConstructAddressList(file.Value[0], out var success));
            if (!success)
            {
              errors |= LfMailParserErrorObjs.To;
            }
            break;
          case "in-reply-to":
            message.InReplyTo.AddRange(ConstructMsgIdList(file.Value[0], out var inReplyToSuccess));
            if (!inReplyToSuccess)
            {
              errors |= LfMailParserErrorObjs.InReplyTo;
            }
            break;
          case "references":
            message.References.AddRange(ConstructMsgIdList(file.Value[0], out var referencesSuccess));
            if (!referencesSuccess)
            {
              errors |= LfMailParserErrorObjs.References;
            }
            break;
          case "comments":
            // Every comments value is decoded separately. Each failure keeps its raw text and sets
            // the Comments flag.
            foreach (var comment in file.Value)
            {
              if (EncodedWord.Parse(comment, out var res2))
              {
                message.Comments.Add(res2);
              }
              else
              {
                message.Comments.Add(comment);
                errors |= LfMailParserErrorObjs.Comments;
              }
            }
            break;
          case "keywords":
            foreach (var keyword in file.Value)
            {
              // Every keywords value is split into its own words, and the words from all values
              // are appended to KeyWords.
              message.KeyWords.AddRange(ConstructKeywordsList(keyword, out var keywordsSuccess));
              if (!keywordsSuccess)
              {
                errors |= LfMailParserErrorObjs.Keywords;
              }
            }
            break;
          case "importance":
            // An unrecognised importance leaves Importance as it was, while an unrecognised
            // priority sets Priority to null.
            var res1 = ParseImportanceFromString(file.Value[0]);
            if (res1 != null)
            {
              message.Importance = res1.Value;
            }
            break;
          case "priority":
            message.Priority = ParsePriorityFromString(file.Value[0]);
            break;
          case "received":
          case "return-path":
          case "resent-date":
          case "resent-message-id":
            // Trace and resent headers are stored raw, without decoding. On first insert the
            // header's own List instance is stored, so later AddRange calls for the same key
            // extend that shared list.
            if (message.OptionalHeaders.ContainsKey(file.Key))
            {
              message.OptionalHeaders[file.Key].AddRange(file.Value);
            }
            else
            {
              message.OptionalHeaders.Add(file.Key, file.Value);
            }
            break;
          case "resent-sender":
          case "resent-to":
          case "resent-cc":
          default:
            // Every value of a remaining header is encoded-word decoded, with raw fallback and the
            // OtherHeaders flag. X-Receiver and X-Sender also end up here before the fallbacks
            // below.
            var list = this.DecodeList(file.Value, out var decodeListSuccess);
            if (!decodeListSuccess)
            {
              errors |= LfMailParserErrorObjs.OtherHeaders;
            }
            if (message.OptionalHeaders.ContainsKey(file.Key))
            {
              message.OptionalHeaders[file.Key].AddRange(list);
            }
            else
            {
              message.OptionalHeaders.Add(file.Key, list);
            }
            break;
        }
      }

      // X-Receiver is used only when no To address was added. A parse failure here leaves To empty
      // and raises no flag. The lookup uses the lowercase key, so it matches only if the
      // dictionary stores that key or compares case-insensitively.
      if (message.To.Count == 0)
      {
        if (headers.TryGetValue("x-receiver", out List<string> xReceivers) && xReceivers != null && xReceivers.Count > 0)
        {
          if (GeneralEmailHeaderParser.TryParseAddressList(xReceivers[0], out List<AddressWrapper> addresses))
          {
            message.To.AddRange(addresses);
          }
        }
      }

      // This runs when no from header assigned From. Its lookup has the same lowercase-key
      // condition as the X-Receiver lookup.
      if (message.From == null)
      {
        if (headers.TryGetValue("x-sender", out List<string> xSenders) && xSenders != null && xSenders.Count > 0)
        {
          if (GeneralEmailHeaderParser.TryParseAddressList(xSenders[0], out List<AddressWrapper> addresses))
          {
            message.From = addresses;
          }
        }
      }

      return errors;
    }

    /// <summary>
    /// The value is trimmed and lower-cased before matching. Both "7bit" and "8bit" map to
    /// SevenBit, and any other value maps to Unknown.
    /// </summary>
    private LfTransferEncoding ConvertToTransferEncoding(string TransferEncodingString)
    {
      switch (TransferEncodingString.Trim().ToLowerInvariant())
      {
        case "7bit":
        case "8bit":
          return LfTransferEncoding.SevenBit;
        case "quoted-printable":
          return LfTransferEncoding.QuotedPrintable;
        case "base64":
          return LfTransferEncoding.Base64;
        case "uuencode":
          return LfTransferEncoding.UUEncode;
        default:
          return LfTransferEncoding.Unknown;
      }
    }

    /// <summary>
    /// On failure the raw header text is wrapped as a single mailbox with empty group and display
    /// names, so callers always get a non-empty list.
    /// </summary>
    private List<AddressWrapper> ConstructAddressList(string address, out bool succeed)
    {
      if (GeneralEmailHeaderParser.TryParseAddressList(address, out List<AddressWrapper> list))
      {
        succeed = true;
        return list;
      }
      else
      {
        succeed = false;
        return new List<AddressWrapper>() { new AddressWrapper() { GroupName = string.Empty, MailBoxList = new List<MailBoxWrapper>() { new MailBoxWrapper() { DisplayName = string.Empty, EmailAddress = address } } } };
      }
    }

    /// <summary>
    /// On failure a one-element list holding the raw header text is returned.
    /// </summary>
    private List<string> ConstructMsgIdList(string msgIdList, out bool succeed)
    {
      if (GeneralEmailHeaderParser.TryParseMsgId(msgIdList, out List<string> ids))
      {
        succeed = true;
        return ids;
      }
      else
      {
        succeed = false;
        return new List<string>() { msgIdList };
      }
    }

    /// <summary>
    /// On failure a one-element list holding the raw keyword text is returned.
    /// </summary>
    private List<string> ConstructKeywordsList(string keywordsList, out bool succeed)
    {
      if (GeneralEmailHeaderParser.TryParseKeywordList(keywordsList, out List<string> words))
      {
        succeed = true;
        return words;
      }
      else
      {
        succeed = false;
        return new List<string>() { keywordsList };
      }
    }

    /// <summary>
    /// Fills the content-type fields in five steps: parse the trimmed value, default a missing
    /// media type, split it into main type and subtype, default the charset, and normalise
    /// external-body modes.
    /// </summary>
    private void SetContentTypeFields(LfMailMessage mail, string contentTypeString)
    {
      contentTypeString = contentTypeString.Trim();
      //send in trimmed version to fix ContentType propertys
      LfContentTypeParser.Parse(contentTypeString, out var contentType);
      mail.ContentType = contentType;

      // MediaType is null only when the trimmed Content-Type was empty. The default is
      // message/rfc822 under a multipart/digest parent and text/plain otherwise. The parent's
      // ContentType is read without a null check.
      if (mail.ContentType.MediaType == null)
      {
        //Get default media type
        string defaultMediaType = null;
        if (mail.Parent != null)
        {
          defaultMediaType = mail.Parent.ContentType.MediaType;
        }

        if (!string.IsNullOrEmpty(defaultMediaType) && string.Equals("multipart/digest", defaultMediaType, StringComparison.OrdinalIgnoreCase))
        {
          mail.ContentType.MediaType = "message/rfc822";
        }
        else
        {
          mail.ContentType.MediaType = "text/plain";
        }
      }

      //Check MediaType start
      var lowerType = mail.ContentType.MediaType.Trim().ToLowerInvariant();
      var index = lowerType.IndexOf("/");
      // Example: "text/html" has its slash at index 4, giving "text" and "html". "text/" (slash
      // last) and "/html" (slash first) take the else branch, so the whole string becomes the main
      // type. For "text/" that main type is not "text", so the subtype is "".
      if ((index > 0) && (index != (lowerType.Length - 1)))
      {
        mail.MediaMainType = lowerType.Substring(0, index);
        mail.MediaSubType = lowerType.Substring(index + 1);
      }
      else
      {
        mail.MediaMainType = lowerType;
        if (mail.MediaMainType == "text")
        {
          mail.MediaSubType = "plain";
        }
        else if (mail.MediaMainType == "multipart")
        {
          mail.MediaSubType = "mixed";
        }
        else
        {
          //Bad media type
          mail.MediaSubType = "";
        }
      }

      if (mail.ContentType.CharSet == null)
      {
        //the CharacterSet for default value:ANSI X 3.4-1968 ("us-ascii") unless specified otherwise.
        if ((mail.MediaMainType.Equals("text", StringComparison.OrdinalIgnoreCase)) && (!mail.MediaSubType.Equals("plain", StringComparison.OrdinalIgnoreCase)))
        {
          mail.ContentType.CharSet = "utf-8";
        }
        else
        {
          mail.ContentType.CharSet = "us-ascii";
        }
      }
      //Check MIME Part 2 Sec 4.1
      if ((!string.IsNullOrEmpty(mail.ContentType.MediaType)) && mail.ContentType.MediaType.Equals("message/external-body", StringComparison.OrdinalIgnoreCase))
      {
        // For message/external-body, a missing mode becomes NETASCII for tftp and ASCII otherwise.
        // BINARY or TENEX becomes OCTET for tftp and LOCAL8 for ftp or anon-ftp, and stays as
        // given for any other access type.
        if (string.IsNullOrEmpty(mail.ContentType.Mode))
        {
          if ((!string.IsNullOrEmpty(mail.ContentType.AccessType)) && mail.ContentType.AccessType.Equals("tftp", StringComparison.OrdinalIgnoreCase))
          {
            mail.ContentType.Mode = "NETASCII";
          }
          else
          {
            mail.ContentType.Mode = "ASCII";
          }
        }
        else if (mail.ContentType.Mode.Equals("BINARY", StringComparison.OrdinalIgnoreCase) || mail.ContentType.Mode.Equals("TENEX", StringComparison.OrdinalIgnoreCase))
        {
          if (!string.IsNullOrEmpty(mail.ContentType.AccessType))
          {
            if (mail.ContentType.AccessType.Equals("tftp", StringComparison.OrdinalIgnoreCase))
            {
              mail.ContentType.Mode = "OCTET";
            }
            else if (mail.ContentType.AccessType.Equals("ftp", StringComparison.OrdinalIgnoreCase) || mail.ContentType.AccessType.Equals("anon-ftp", StringComparison.OrdinalIgnoreCase))
            {
              mail.ContentType.Mode = "LOCAL8";
            }
          }
        }
      }
    }

    /// <summary>
    /// Matching is case-insensitive. Null is returned for anything else, so the caller can tell
    /// "not given" from Normal.
    /// </summary>
    private LfMailImportance? ParseImportanceFromString(string importanceStr)
    {
      if (string.Equals(importanceStr, "normal", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailImportance.Normal;
      }
      else if (string.Equals(importanceStr, "low", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailImportance.Low;
      }
      else if (string.Equals(importanceStr, "high", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailImportance.High;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Returns null for unrecognised text, and SetHeaderFields stores that null directly in
    /// Priority.
    /// </summary>
    private LfMailPriority? ParsePriorityFromString(string priorityStr)
    {
      if (string.Equals(priorityStr, "normal", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailPriority.Normal;
      }
      else if (string.Equals(priorityStr, "non-urgent", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailPriority.NonUrgent;
      }
      else if (string.Equals(priorityStr, "urgent", StringComparison.OrdinalIgnoreCase))
      {
        return LfMailPriority.Urgent;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// A null or empty input returns an empty list with succeed true. Otherwise succeed turns false
    /// as soon as any value fails to decode, and the failing value is kept raw in its original
    /// position.
    /// </summary>
    private List<string> DecodeList(List<string> inputList, out bool succeed) 
    {
      var listOut = new List<string>();
      succeed = true;

      if (inputList == null || inputList.Count == 0) 
      {
        return listOut;
      }
      else 
      {
        foreach (var input in inputList) 
        {
          if (EncodedWord.Parse(input, out var res)) 
          {
            listOut.Add(res);
          }
          else 
          {
            succeed = false;
            listOut.Add(input);
          }
        }
        return listOut;
      }
    }
  }
}
