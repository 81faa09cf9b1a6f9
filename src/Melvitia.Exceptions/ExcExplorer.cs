/*
 * Classifies an exception from the communication service or from WCF into one of the ExcTypeEnum
 * kinds and renders it as text at several levels of detail. The constructor first checks that each
 * static lookup table has as many entries as its enum has names. It then picks ExcType from the
 * runtime type of the exception and, for CommServiceFaultDetail faults, from the type of the fault
 * detail. UserMessage turns ExcType, or the error code for device and operation errors, into an
 * ExcSenseEnum through the *_SENSE_REFS tables, then into localized text through SENSE_MSGS.
 * TopMessage, AllMessages and FullDebug walk the exception, its fault detail, inner exceptions and
 * related device exceptions recursively, giving progressively longer texts. Exc and ExcType are
 * set only in the constructor, and the properties branch on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using Melvitia.Exceptions.Resources;
using Melvitia.StringUtils;
using Melvitia.Exceptions;


namespace Melvitia.Exceptions
{
	/// <summary>
	/// Brouzdá exceptions produkovaných Logger Communication Service
	/// </summary>
	public class ExcExplorer
	{
		/// <summary>
		/// Indent for each field value under its heading in the debug dumps, and for
		/// related-exception text in AllMessages.
		/// </summary>
		private const int INDENT_VALUES = 2; // počet mezer před nejvybíravější indentování
		/// <summary>
		/// Extra indent added on top of indentLevel * 4 to each related-exception block in the
		/// debug dumps, so at indentLevel 0 such a block starts 4 positions in.
		/// </summary>
		private const int INDENT_RELATED_EXCS = 4; // počet mezer před nejvybíravější indentování


		#region ======== UVOLNĚNÉ PROPERTIES =================

		/// <summary>
		/// Prohlédnutá exception
		/// </summary>
		public Exception Exc { get; private set; }

		/// <summary>
		/// Interpretovaný typ prohlédnuté exception
		/// </summary>
		public ExcTypeEnum ExcType { get; private set; }
		#endregion


		#region ======== KONSTRUKTOR =========================

		/// <summary>
		/// Konstruktor, který též kontroluje konzistenci tabulek jednotlivých prvků
		/// explorace exception.
		/// </summary>
		/// <param name="e"></param>
		public ExcExplorer(Exception e)
		{
			// These checks compare entry counts with the number of enum names. They catch a table
			// that has lost or gained an entry, but not one whose size matches while a mapping is
			// wrong. They run on every construction and throw before Exc is set, so an incomplete
			// table makes every explorer fail at creation rather than later inside UserMessage.
			if (EXCTYPE_SENSE_REFS.Count != Enum.GetNames(typeof(ExcTypeEnum)).Length)
			{
				throw new NotImplementedException("EXCTYPE_SENSE_REFS is not complete!");
			}
			if (DEVCOMMERR_SENSE_REFS.Count != Enum.GetNames(typeof(DevCommErrorEnum)).Length)
			{
				throw new NotImplementedException("DEVCOMMERR_SENSE_BINDS is not complete!");
			}
			if (OPERR_SENSE_REFS.Count != Enum.GetNames(typeof(OperationErrorEnum)).Length)
			{
				throw new NotImplementedException("OPERR_SENSE_BINDS is not complete!");
			}
			if (SENSE_MSGS.Count != Enum.GetNames(typeof(ExcSenseEnum)).Length)
			{
				throw new NotImplementedException("SENSE_MSGS is not complete!");
			}

			// Exc is stored even when null; the text properties then return
			// FixExcCannotGetInfoBecauseNull. A null e fails every type test below and ends as
			// ExcTypeEnum.Exc.
			Exc = e;
			// The FaultException<T> tests must come before the plain FaultException test, because
			// FaultException<T> derives from FaultException and would otherwise be classified as
			// ServiceModelExc. For a CommServiceFaultDetail fault the detail subtype decides the
			// kind, so a fault carrying DevCommExcDetail is treated like a local DevCommException.
			if (e is FaultException<CommServiceFaultDetail>)
			{
				CommServiceFaultDetail detail = (e as FaultException<CommServiceFaultDetail>).Detail;
				if (detail is DevCommExcDetail)
				{
					ExcType = ExcTypeEnum.CommServiceDevCommExc;
				}
				else if (detail is OperationExcDetail)
				{
					ExcType = ExcTypeEnum.CommServiceOperationExc;
				}
				else
				{
					// Any other CommServiceFaultDetail, including a null Detail, lands here.
					ExcType = ExcTypeEnum.CommServiceExc;
				}
			}
			else if (e is FaultException<ExceptionDetail>)
			{
				ExcType = ExcTypeEnum.ServiceModelUnhandledExc;
			}
			else if (e is FaultException<CommunicationException>)
			{
				ExcType = ExcTypeEnum.ServiceModelCommExc;
			}
			else if (e is FaultException)
			{
				ExcType = ExcTypeEnum.ServiceModelExc;
			}
			else if (e is CommServiceException)
			{
				// DevCommException and OperationException are recognized only inside this branch,
				// that is only when they also pass the CommServiceException test; otherwise they
				// end as plain Exc.
				if (e is DevCommException)
				{
					ExcType = ExcTypeEnum.CommServiceDevCommExc;
				}
				else if (e is OperationException)
				{
					ExcType = ExcTypeEnum.CommServiceOperationExc;
				}
				else
				{
					ExcType = ExcTypeEnum.CommServiceExc;
				}
			}
			else
			{
				// Any other exception type, and a null e, lands here.
				ExcType = ExcTypeEnum.Exc;
			}

		}

		#endregion


		#region ======== PREPROCESORY PLNĚ KONZISTENTNÍCH TABULEK =========

		/// <summary>
		/// Uživatelský výstižně-dostačující resumující text
		/// </summary>
		public string UserMessage
		{
			get
			{
				if (Exc == null)
				{
					return StrLocal.FixExcCannotGetInfoBecauseNull;
				}

				// Two-stage lookup: ExcType to ExcSenseEnum to text. In EXCTYPE_SENSE_REFS only
				// CommServiceDevCommExc and CommServiceOperationExc map to NotAvailable, so only
				// they fall through to the per-error tables below; every other kind returns a
				// fixed text here. Example: an InvalidOperationException has ExcType Exc, which
				// maps to ExcSenseEnum.Exc and returns StrLocal.FixExc.
				if (EXCTYPE_SENSE_REFS[ExcType] != ExcSenseEnum.NotAvailable)
				{
					return SENSE_MSGS[EXCTYPE_SENSE_REFS[ExcType]];
				}
				else if (Exc is FaultException<CommServiceFaultDetail>)
				{
					if (ExcType == ExcTypeEnum.CommServiceDevCommExc)
					{
						// The constructor chose CommServiceDevCommExc for a fault only when Detail
						// is DevCommExcDetail, so this cast matches.
						DevCommExcDetail det = (DevCommExcDetail)(Exc as FaultException<CommServiceFaultDetail>).Detail;
						// Most device error codes share the DevCommFailed sense, so the user text
						// groups them; the exact Error value appears only in FullDebug.
						// DevCommErrorEnum.NotAvailable maps to the FixNotAvailable text.
						string sense = SENSE_MSGS[DEVCOMMERR_SENSE_REFS[det.Error]];
						// Only the DeviceRespondedError sense is run through String.Format. Its
						// argument is the device's response code, translated through the table for
						// the device type, or the bare number if no text exists.
						if (DEVCOMMERR_SENSE_REFS[det.Error] == ExcSenseEnum.CommServiceDevCommExc_DeviceRespondedError)
						{
							sense = String.Format(sense, DeviceErrorResponseCodeToMsg(det.DeviceErrorResponseCode,det.DeviceErrorResponseCodeDevType));
						}
						return sense;
					}
					else if (ExcType == ExcTypeEnum.CommServiceOperationExc)
					{
						// The OpIsChainSuccessor... errors all map to the single JoinChainOpFailed
						// sense, so the user cannot tell them apart here.
						return SENSE_MSGS[OPERR_SENSE_REFS[((Exc as FaultException<CommServiceFaultDetail>).Detail as OperationExcDetail).Error]];
					}
					else
					{
						// Reached only if EXCTYPE_SENSE_REFS is changed to map CommServiceExc to
						// NotAvailable, because that table currently answers CommServiceExc at the
						// top.
						throw new NotImplementedException(String.Format(StrLocal.FmtExcUserMessageNotImplemented,ExcType));
					}
				}
				else if (Exc is CommServiceException)
				{
					if (ExcType == ExcTypeEnum.CommServiceDevCommExc)
					{
						// The same logic as the fault branch above, applied to the locally thrown
						// exception; the two branches must stay in step.
						DevCommException dexc = (DevCommException)Exc;
						string sense = SENSE_MSGS[DEVCOMMERR_SENSE_REFS[dexc.Error]];
						if (DEVCOMMERR_SENSE_REFS[dexc.Error] == ExcSenseEnum.CommServiceDevCommExc_DeviceRespondedError)
						{
							sense = String.Format(sense, DeviceErrorResponseCodeToMsg(dexc.DeviceErrorResponseCode, dexc.DeviceErrorResponseCodeDevType));
						}
						return sense;
					}
					else if (ExcType == ExcTypeEnum.CommServiceOperationExc)
					{
						return SENSE_MSGS[OPERR_SENSE_REFS[(Exc as OperationException).Error]];
					}
					else
					{
						// As in the fault branch, reached only if CommServiceExc is mapped to
						// NotAvailable.
						throw new NotImplementedException(String.Format(StrLocal.FmtExcUserMessageNotImplemented, ExcType));
					}
				}
				else
				{
					// Reached when the table maps a kind outside the CommService group to
					// NotAvailable. The exception then propagates to callers of UserMessage and
					// UserAndAllMsgs.
					throw new NotImplementedException(String.Format(StrLocal.FmtExcUserMessageTypeMismatch, ExcType));
				}

			}
		}

		/// <summary>
		/// Textový výpis vrchlejší exception. Obsahuje i více, než UserMessage.
		/// </summary>
		public string TopMessage
		{
			get
			{
				if (Exc == null)
				{
					return StrLocal.FixExcCannotGetInfoBecauseNull;
				}

				// For the three CommService kinds, a fault yields its detail's message (the
				// FaultException's own Message is not used) and a local exception yields its own
				// message. The constructor sets these kinds only for such faults or for
				// CommServiceException instances, so the else cast matches.
				if ((ExcType == ExcTypeEnum.CommServiceDevCommExc) || (ExcType == ExcTypeEnum.CommServiceOperationExc) || (ExcType == ExcTypeEnum.CommServiceExc))
				{
					if (Exc is FaultException<CommServiceFaultDetail>)
					{
						return (Exc as FaultException<CommServiceFaultDetail>).Detail.Message;
					}
					else
					{
						return (Exc as CommServiceException).Message;
					}
				}
				else if (ExcType == ExcTypeEnum.ServiceModelUnhandledExc)
				{
					// WCF detail kinds join the fault's message and the carried detail's message
					// with a colon, for example "A: B".
					return Exc.Message + ": " + (Exc as FaultException<ExceptionDetail>).Detail.Message;
				}
				else if (ExcType == ExcTypeEnum.ServiceModelCommExc)
				{
					return Exc.Message + ": " + (Exc as FaultException<CommunicationException>).Detail.Message;
				}
				else if (ExcType == ExcTypeEnum.ServiceModelExc)
				{
					return (Exc as FaultException).Message;
				}
				else
				{
					return Exc.Message;
				}
			}
		}

		/// <summary>
		/// Všechn dostupné texty resumující a doplňující příčinu chyby.
		/// </summary>
		public string AllMessages
		{
			get
			{
				if (Exc == null)
				{
					return StrLocal.FixExcCannotGetInfoBecauseNull;
				}

				// These branches repeat the constructor's type tests instead of reading ExcType. A
				// CommServiceFaultDetail fault lists only its detail chain and omits the fault's
				// own message. The two WCF detail branches put the fault message on its own line
				// first. Plain FaultException and local exceptions go through GetExcAllMessages.
				if (Exc is FaultException<CommServiceFaultDetail>)
				{
					return GetCommServiceFaultDetailAllMessages((Exc as FaultException<CommServiceFaultDetail>).Detail);
				}
				else if (Exc is FaultException<ExceptionDetail>)
				{
					return Exc.Message + Environment.NewLine + GetServiceModelFaultDetailAllMessages((Exc as FaultException<ExceptionDetail>).Detail);
				}
				else if (Exc is FaultException<CommunicationException>)
				{
					return Exc.Message + Environment.NewLine + GetExcAllMessages((Exc as FaultException<CommunicationException>).Detail);
				}
				else
				{
					return GetExcAllMessages(Exc);
				}
			}
		}

		/// <summary>
		/// Builds one "- " list item per detail, depth-first: the detail's message, then each
		/// related detail indented by INDENT_VALUES, then the inner detail at the caller's level.
		/// Each recursive text is indented as a whole, so a related detail's own related details
		/// nest one step deeper. Example: A with related B and inner C lists A, then B indented,
		/// then C at A's level.
		/// </summary>
		private static string GetCommServiceFaultDetailAllMessages(CommServiceFaultDetail detail)
		{
			// Recursive calls are made only for non-null details, so this text appears only when
			// the top-level detail is null.
			if (detail == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "CommServiceFaultDetail");
			}

			StringBuilder sb = new StringBuilder();
			StringUtils.ExtensionMethods.AppendListItem(sb, "- ", detail.Message);
			if (detail is DevCommExcDetail)
			{
				if ((detail as DevCommExcDetail).RelatedExceptions != null)
				{
					foreach (DevCommExcDetail e in (detail as DevCommExcDetail).RelatedExceptions)
					{
						StringUtils.ExtensionMethods.AppendTextWithIndent(sb, GetCommServiceFaultDetailAllMessages(e), INDENT_VALUES);
					}
				}
			}
			// The inner chain is appended without extra indent, so it reads as a flat list under
			// the top message.
			if (detail.InnerException != null)
			{
				sb.Append(GetCommServiceFaultDetailAllMessages(detail.InnerException));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same item-per-detail walk as above, for WCF ExceptionDetail, which has no related
		/// exceptions.
		/// </summary>
		private static string GetServiceModelFaultDetailAllMessages(ExceptionDetail detail)
		{
			if (detail == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "ExceptionDetail");
			}

			StringBuilder sb = new StringBuilder();
			StringUtils.ExtensionMethods.AppendListItem(sb, "- ", detail.Message);
			if (detail.InnerException != null)
			{
				sb.Append(GetServiceModelFaultDetailAllMessages(detail.InnerException));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Same walk for live exceptions. Related exceptions of a DevCommException are reached by
		/// index, because this type exposes a count and an accessor instead of a list.
		/// </summary>
		private static string GetExcAllMessages(Exception e)
		{
			if (e == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "Exception");
			}

			StringBuilder sb = new StringBuilder();
			StringUtils.ExtensionMethods.AppendListItem(sb, "- ", e.Message);
			// RelatedExceptionsCount is evaluated again on every loop pass, as well as in this
			// guard.
			if ((e is DevCommException) && (e as DevCommException).RelatedExceptionsCount()>0)
			{
				DevCommException dce = e as DevCommException;
				for (int i = 0; i < dce.RelatedExceptionsCount(); i++)
				{
					StringUtils.ExtensionMethods.AppendTextWithIndent(sb, GetExcAllMessages(dce.GetRelatedException(i)), INDENT_VALUES);
				}
			}
			if (e.InnerException != null)
			{
				sb.Append(GetExcAllMessages(e.InnerException));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Spojení UserMessage a AllMessages.
		/// </summary>
		public string UserAndAllMsgs
		{
			get
			{
				if (Exc == null)
				{
					return StrLocal.FixExcCannotGetInfoBecauseNull;
				}
				// Each part ends with a newline from AppendLine. A NotImplementedException from
				// UserMessage propagates out of this property.
				return new StringBuilder().AppendLine(UserMessage).AppendLine(AllMessages).ToString();
			}
		}

		/// <summary>
		/// Plný výpis všech exceptions s veškerými dostupnými poli.
		/// Vhodné pro odeslání do logu a následující důkladnou analýzu příčin chybového stavu, 
		/// pokud audit-trail nepomáhá.
		/// </summary>
		public string FullDebug
		{
			get
			{
				if (Exc == null)
				{
					return StrLocal.FixExcCannotGetInfoBecauseNull;
				}

				// The "Top most exception" title is kept for CommService faults and for exceptions
				// without a WCF detail. The two WCF detail branches below assign rather than
				// append, replacing it with the TOP and DETAIL banners from
				// GetFaultExceptionTopDebug.
				string ret = GetDebugTitle("Top most exception");
				// This if is separate from the else-if chain below. A CommServiceFaultDetail fault
				// therefore also reaches the final else, and the GetExcAllDebug dump of the
				// FaultException itself is appended after its detail dump.
				if (Exc is FaultException<CommServiceFaultDetail>)
				{
					// Inner-exception numbering starts at 1 and indentation at level 0.
					ret += GetCommServiceFaultDetailAllDebug((Exc as FaultException<CommServiceFaultDetail>).Detail, 1, 0);
				}
				if (Exc is FaultException<ExceptionDetail>)
				{
					// The fault's own fields come first, then the ExceptionDetail chain under the
					// DETAIL banner.
					ret = GetFaultExceptionTopDebug(Exc as FaultException,"FaultException<System.ServiceModel.ExceptionDetail>")
						+GetServiceModelFaultDetailAllDebug((Exc as FaultException<ExceptionDetail>).Detail, 1);
				}
				else if (Exc is FaultException<CommunicationException>)
				{
					// The CommunicationException carried as detail is dumped like a live
					// exception, including its own inner chain.
					ret = GetFaultExceptionTopDebug(Exc as FaultException, "FaultException<System.ServiceModel.CommunicationException>")
						+ GetExcAllDebug((Exc as FaultException<CommunicationException>).Detail, 1, 0);
				}
				else
				{
					ret += GetExcAllDebug(Exc, 1, 0);
				}

				return ret;
			}
		}

		/// <summary>
		/// Zpracování aktuální CommServiceFaultDetail.
		/// </summary>
		/// <param name="detail"></param>
		private static string GetCommServiceFaultDetailAllDebug(CommServiceFaultDetail detail, int innerExcLevel, int indentLevel)
		{
			// Recursive calls are made only for non-null details, so this text appears only when
			// the top-level detail is null.
			if (detail == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "CommServiceFaultDetail");
			}

			// Each field is written as its name on one line with its value indented beneath it;
			// AppendLine and AppendTextWithIndent both return the same builder, so the calls
			// chain.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Type").AppendTextWithIndent( detail.Type, INDENT_VALUES);
			sb.AppendLine("Message").AppendTextWithIndent(detail.Message, INDENT_VALUES);
			sb.AppendLine("StackTrace").AppendTextWithIndent(detail.StackTrace, INDENT_VALUES);
			if (detail is DevCommExcDetail)
			{
				DevCommExcDetail dfault = detail as DevCommExcDetail;
				// The error is written as its enum name via ToString.
				sb.AppendLine("DevCommException.Error").AppendTextWithIndent(dfault.Error.ToString(), INDENT_VALUES);
				// The response code is written as table text for its device type, or as the bare
				// number.
				sb.AppendLine("DevCommException.DeviceErrorResponseCode").AppendTextWithIndent(DeviceErrorResponseCodeToMsg(dfault.DeviceErrorResponseCode,dfault.DeviceErrorResponseCodeDevType), INDENT_VALUES);
				if (dfault.RelatedExceptions != null)
				{
					// Worked indent: at indentLevel 0 a related block is shifted by 0 * 4 + 4 = 4.
					// A related detail of that related detail is shifted by 4 inside the already
					// shifted block, so it ends 8 positions in.
					int relExcPosition = 1;
					foreach (DevCommExcDetail e in dfault.RelatedExceptions)
					{
						// Related exceptions are numbered from 1 in their own counter and are
						// rendered one indent level deeper than their parent; the indent added here
						// nests, so the block is built at the same indentLevel and its inner chain
						// starts again at level 1.
						sb.AppendTextWithIndent(GetDebugTitle(String.Format("DevCommExc Related exception position ({0})", relExcPosition)), indentLevel * 4 + INDENT_RELATED_EXCS);
						sb.AppendTextWithIndent(GetCommServiceFaultDetailAllDebug(e, 1, indentLevel), indentLevel * 4 + INDENT_RELATED_EXCS);
						relExcPosition++;
					}
				}
			}
			// An operation detail adds only its Error enum name; it has no related exceptions.
			if (detail is OperationExcDetail)
			{
				OperationExcDetail ofault = detail as OperationExcDetail;
				sb.AppendLine("OperationException.Error").AppendTextWithIndent(ofault.Error.ToString(), INDENT_VALUES);
			}
			// Inner titles sit at indentLevel * 4, which is 0 for chains started from FullDebug.
			if (detail.InnerException != null)
			{
				sb.AppendTextWithIndent(GetDebugTitle(String.Format("Inner exception level ({0})", innerExcLevel)), indentLevel * 4);
				// Worked numbering: a call with innerExcLevel 1 titles its inner detail "Inner
				// exception level (1)" and recurses with 2, so the next inner detail is titled
				// (2).
				innerExcLevel++;
				sb.AppendTextWithIndent(GetCommServiceFaultDetailAllDebug(detail.InnerException, innerExcLevel, indentLevel), indentLevel * 4);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Dumps an ExceptionDetail chain with no indentation, each inner detail after its own
		/// numbered banner. Unlike the other two dump methods, it adds a newline after the
		/// recursive text.
		/// </summary>
		private static string GetServiceModelFaultDetailAllDebug(ExceptionDetail detail, int innerExcLevel)
		{
			if (detail == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "ExceptionDetail");
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Type").AppendTextWithIndent(detail.Type, INDENT_VALUES);
			sb.AppendLine("Message").AppendTextWithIndent(detail.Message, INDENT_VALUES);
			sb.AppendLine("HelpLink").AppendTextWithIndent(detail.HelpLink, INDENT_VALUES);
			sb.AppendLine("StackTrace").AppendTextWithIndent(detail.StackTrace, INDENT_VALUES);
			if (detail.InnerException != null)
			{
				sb.Append(GetDebugTitle(String.Format("Inner exception level ({0})", innerExcLevel)));
				// Incremented after the title is written, so the title shows the current level and
				// the recursion receives the next one.
				innerExcLevel++;
				sb.AppendLine(GetServiceModelFaultDetailAllDebug(detail.InnerException, innerExcLevel));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Zpracování aktuální Exception.
		/// </summary>
		/// <param name="exc"></param>
		private static string GetExcAllDebug(Exception exc, int innerExcLevel, int indentLevel)
		{
			// Recursive calls are made only for non-null exceptions, so this text appears only
			// when the top-level exception is null.
			if (exc == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "Exception");
			}

			StringBuilder sb = new StringBuilder();
			// GetType().ToString() gives the full type name, including the namespace and any
			// generic arguments.
			sb.AppendLine("Type").AppendTextWithIndent(exc.GetType().ToString(), INDENT_VALUES);
			sb.AppendLine("Message").AppendTextWithIndent(exc.Message, INDENT_VALUES);
			sb.AppendLine("HelpLink").AppendTextWithIndent(exc.HelpLink, INDENT_VALUES);
			sb.AppendLine("Source").AppendTextWithIndent(exc.Source, INDENT_VALUES);
			sb.AppendLine("StackTrace").AppendTextWithIndent(exc.StackTrace, INDENT_VALUES);
			if (exc is DevCommException)
			{
				DevCommException dexc = exc as DevCommException;
				sb.AppendLine("DevCommException.Error").AppendTextWithIndent(dexc.Error.ToString(), INDENT_VALUES);
				sb.AppendLine("DevCommException.DeviceErrorResponseCode").AppendTextWithIndent(DeviceErrorResponseCodeToMsg(dexc.DeviceErrorResponseCode,dexc.DeviceErrorResponseCodeDevType), INDENT_VALUES);
				// Same related-block layout as the fault-detail dump. relExcPosition always equals
				// i + 1, so the blocks are numbered from 1.
				if (dexc.RelatedExceptionsCount()>0)
				{
					int relExcPosition = 1;
					for (int i = 0; i < dexc.RelatedExceptionsCount(); i++)
					{
						sb.AppendTextWithIndent(GetDebugTitle(String.Format("DevCommExc Related exception position ({0})", relExcPosition)), indentLevel * 4 + INDENT_RELATED_EXCS);
						sb.AppendTextWithIndent(GetExcAllDebug(dexc.GetRelatedException(i), 1, indentLevel), indentLevel * 4 + INDENT_RELATED_EXCS);
						relExcPosition++;
					}
				}
			}
			// Operation exceptions add only their Error enum name.
			if (exc is OperationException)
			{
				OperationException oexc = exc as OperationException;
				sb.AppendLine("OperationException.Error").AppendTextWithIndent(oexc.Error.ToString(), INDENT_VALUES);
			}
			if (exc.InnerException != null)
			{
				// Inner titles and inner text use the same indentLevel * 4 offset, so the inner
				// chain lines up with this exception's fields.
				sb.AppendTextWithIndent(GetDebugTitle(String.Format("Inner exception level ({0})", innerExcLevel)), indentLevel * 4);
				innerExcLevel++;
				sb.AppendTextWithIndent(GetExcAllDebug(exc.InnerException, innerExcLevel, indentLevel), indentLevel * 4);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes the fault's own fields between a "&lt;prefix&gt; TOP" banner and a
		/// "&lt;prefix&gt; DETAIL" banner, so the detail dump the caller appends falls under the
		/// DETAIL heading. A null fault returns the not-available text with no banners.
		/// </summary>
		private static string GetFaultExceptionTopDebug(FaultException exc, string titlePrefix)
		{
			if (exc == null)
			{
				return String.Format(StrLocal.FmtExcCannotGetInfoBecauseNull, "FaultException");
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(GetDebugTitle(titlePrefix+" TOP"));
			sb.AppendLine("Type").AppendTextWithIndent(exc.GetType().ToString(), INDENT_VALUES);
			sb.AppendLine("Message").AppendTextWithIndent(exc.Message, INDENT_VALUES);
			sb.AppendLine("HelpLink").AppendTextWithIndent(exc.HelpLink, INDENT_VALUES);
			sb.AppendLine("StackTrace").AppendTextWithIndent(exc.StackTrace, INDENT_VALUES);
			sb.Append(GetDebugTitle(titlePrefix+" DETAIL"));

			return sb.ToString();
		}

		/// <summary>
		/// Returns the title between two identical rows of '#', each line ending in a newline.
		/// </summary>
		private static string GetDebugTitle(string title)
		{
			return new StringBuilder()
				.AppendLine("############################################################")
				.AppendLine(title)
				.AppendLine("############################################################").ToString();
		}

		/// <summary>
		/// Vrátí popis DeviceError kódu podle devType. Pokud popis není v tabulce, jako návratová hodnota je
		/// konvertovaný kód.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public static string DeviceErrorResponseCodeToMsg(int code, DeviceErrorResponseCodeDevTypeEnum dev)
		{
			// Selects the message table for the device type; device types without a table return
			// early.
			Dictionary<int,string> dict = null;
			switch (dev)
			{
					case   DeviceErrorResponseCodeDevTypeEnum.Multilogger:  dict=MULTILOGGER_DEV_ERR_RESPONSE_CODE_MSGS; break;
						case DeviceErrorResponseCodeDevTypeEnum.RSLogger: dict= RSLOGGER_DEV_ERR_RESPONSE_CODE_MSGS; break;
							// Any device type without a table returns the code as decimal text at
							// once, so dict is non-null after the switch.
							default: return code.ToString();
			}
			// Codes missing from the table also fall back to decimal text. Example: RSLogger with
			// code 5, which is not among its keys 2, 3 and 4, returns "5".
			if (dict.ContainsKey(code))
			{
				return dict[code];
			}
			return code.ToString();
		}
		#endregion
		
		#region ======== VYCUCHÁVÁTKO ================
		/// <summary>
		/// Specifikuje chybu kvalifikovanou pro typ DevCommErrorEnum.
		/// Pokud není exception typu DevCommException, pak je návratová
		/// hodnotou DevCommErrroEnum.NotAvailable
		/// </summary>
		public DevCommErrorEnum DevCommExcError
		{
			get
			{
				// Relies on the ExcType chosen in the constructor instead of repeating the type
				// tests. A null Exc has ExcType Exc and therefore yields NotAvailable.
				if (ExcType == ExcTypeEnum.CommServiceDevCommExc)
				{
					if (Exc is FaultException<CommServiceFaultDetail>)
					{
						// The constructor set CommServiceDevCommExc for a fault only when Detail
						// is DevCommExcDetail, so this cast matches.
						return ((((Exc as FaultException<CommServiceFaultDetail>).Detail) as DevCommExcDetail).Error);
					}
					else
					{
						// A local exception gets this kind only when it is a DevCommException.
						return (Exc as DevCommException).Error;
					}
				}
				else
				{
					return DevCommErrorEnum.NotAvailable;
				}
			}
		}

		/// <summary>
		/// Specifikuje chybu kvalifikovanou pro typ OperationErrorEnum.
		/// Pokud není exception typu OperationException, pak je návratová
		/// hodnotou OperationErrorEnum.NotAvailable
		/// </summary>
		public OperationErrorEnum OperationExcError
		{
			get
			{
				// Relies on ExcType in the same way as DevCommExcError. Any other kind, including
				// a null Exc, yields NotAvailable.
				if (ExcType == ExcTypeEnum.CommServiceOperationExc)
				{
					if (Exc is FaultException<CommServiceFaultDetail>)
					{
						// The constructor set CommServiceOperationExc for a fault only when Detail
						// is OperationExcDetail, so this cast matches.
						return ((((Exc as FaultException<CommServiceFaultDetail>).Detail) as OperationExcDetail).Error);
					}
					else
					{
						// A local exception gets this kind only when it is an OperationException.
						return (Exc as OperationException).Error;
					}
				}
				else
				{
					return OperationErrorEnum.NotAvailable;
				}
			}
		}
		#endregion
		

		#region ======== KONZISTENTNÍ TABULKY S ADRESAMI DALŠÍCH TABULEK ================
		/// <summary>
		/// Tabulka, která specifikuje význam prohlédnuté exception.
		/// </summary>
		public static readonly Dictionary<ExcTypeEnum, ExcSenseEnum> EXCTYPE_SENSE_REFS = new Dictionary<ExcTypeEnum, ExcSenseEnum>()
		{
			{ExcTypeEnum.CommServiceDevCommExc			 ,ExcSenseEnum.NotAvailable},

			{ExcTypeEnum.CommServiceOperationExc		 ,ExcSenseEnum.NotAvailable},
			{ExcTypeEnum.CommServiceExc					 ,ExcSenseEnum.CommService_Exc},
			{ExcTypeEnum.ServiceModelUnhandledExc		 ,ExcSenseEnum.ServiceModel_UnhandledExc},
			{ExcTypeEnum.ServiceModelCommExc			 ,ExcSenseEnum.ServiceModel_CommExc},
			{ExcTypeEnum.ServiceModelExc				 ,ExcSenseEnum.ServiceModel_Exc},

			{ExcTypeEnum.Exc							 ,ExcSenseEnum.Exc},

			{ExcTypeEnum.Null							 ,ExcSenseEnum.Null}
		};

		/// <summary>
		/// Tabulka, která specifikuje význam DevCommErrorEnum ve vlastnostech HumanReadable apod.
		/// </summary>
		public static readonly Dictionary<DevCommErrorEnum, ExcSenseEnum> DEVCOMMERR_SENSE_REFS = new Dictionary<DevCommErrorEnum, ExcSenseEnum>()
		{
			{DevCommErrorEnum.NotAvailable									        ,ExcSenseEnum.NotAvailable},
			{DevCommErrorEnum.CannotOpenCommIntf								    ,ExcSenseEnum.CommServiceDevCommExc_CannotOpenCommIntf},
			{DevCommErrorEnum.UnexpectedResponseData								,ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.UnexpectedResponse									  ,ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseEncodedCobsContainsFrameDetectChar			,ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseDecodingCobsErrorNotSpecified				, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseGetDataLengthErrorNotSpecified				, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseCRC										, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseParsePacketErrorNotSpecified				, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseSender				                        , ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.BadResponseBadPacketNumber		                    , ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.ReceiveResponseFailedErrorNotSpecified				, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.DevNotRespondFrameDetectNoCharTimeouted				, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.DevNotRespondFrameDetectCharToCharTimeouted			, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.DevNotRespondFrameDetectTooManyIllegallCharsArrived	, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.DevNotRespondInFrameTimeouted							, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.SendRequestFailedErrorNotSpecified					, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.SendRequestFailedEncodingCobsErrorNotSpecified		, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.SendRequestFailedBuildPacketErrorNotSpecified			, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.CannotCloseCommIntf									, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.Unspecified											, ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			
			{DevCommErrorEnum.DeviceRespondedError									, ExcSenseEnum.CommServiceDevCommExc_DeviceRespondedError},
			{DevCommErrorEnum.StartOfCommunicationDetectedDifferentDeviceThenExpected	, ExcSenseEnum.CommServiceDevCommExc_DetectedDifferentDeviceThenExpected},
			{DevCommErrorEnum.KeyboardSetupActiveDetected							, ExcSenseEnum.CommServiceDevCommExc_KeyboardSetupActiveDetected},
			{DevCommErrorEnum.PCSetupActiveDetected									, ExcSenseEnum.CommServiceDevCommExc_PCSetupActiveDetected},
			{DevCommErrorEnum.WebSetupActiveDetected								, ExcSenseEnum.CommServiceDevCommExc_WebSetupActiveDetected},
			{DevCommErrorEnum.RecordReadActiveDetected								, ExcSenseEnum.CommServiceDevCommExc_RecordReadActiveDetected},
			{DevCommErrorEnum.NConfChangedDuringKeepingMode							, ExcSenseEnum.CommServiceDevCommExc_NConfChangedDuringKeepingMode},
			{DevCommErrorEnum.UnableToDisableFlagRecordReadActive					, ExcSenseEnum.CommServiceDevCommExc_UnableToDisableFlagRecordReadActive},
			{DevCommErrorEnum.UnableToDisableFlagPCSetupActive						, ExcSenseEnum.CommServiceDevCommExc_UnableToDisableFlagPCSetupActive},
			{DevCommErrorEnum.DeviceSignalsFullMemButNotFullMemDownloaded			, ExcSenseEnum.CommServiceDevCommExc_DeviceSignalsFullMemButNotFullMemDownloaded},
			{DevCommErrorEnum.AfterWriteToRtcVerifFailed							, ExcSenseEnum.CommServiceDevCommExc_AfterWriteToRtcVerifFailed},
			{DevCommErrorEnum.DevNotRespondTimeouted							    , ExcSenseEnum.CommServiceDevCommExc_DevCommFailed},
			{DevCommErrorEnum.FailedToResetDevice							     	    , ExcSenseEnum.CommServiceDevCommExc_FailedToResetDevice},		
			{DevCommErrorEnum.CommOkButUnknownDeviceDetected						, ExcSenseEnum.CommServiceDevCommExc_CommOkButUnknownDeviceDetected}
		};

		/// <summary>
		/// Tabulka, která specifikuje význam OperationErrorEnum ve vlastnostech HumanReadable apod.
		/// </summary>
		public static readonly Dictionary<OperationErrorEnum, ExcSenseEnum> OPERR_SENSE_REFS = new Dictionary<OperationErrorEnum, ExcSenseEnum>()
		{
			{OperationErrorEnum.NotAvailable														,ExcSenseEnum.NotAvailable},
			{OperationErrorEnum.Unspecified															,ExcSenseEnum.CommServiceOpExc_Unspecified},
			{OperationErrorEnum.OpNotSupportedByDevice												,ExcSenseEnum.CommServiceOpExc_OpNotSupportedByDevice},
			{OperationErrorEnum.OpOnSameConnInProgressButDiffDevType								,ExcSenseEnum.CommServiceOpExc_OpOnSameConnInProgressButDiffDevType},
			{OperationErrorEnum.SameOpInProgress													,ExcSenseEnum.CommServiceOpExc_SameOpInProgress},
			{OperationErrorEnum.SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed				,ExcSenseEnum.CommServiceOpExc_SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed},
			{OperationErrorEnum.OpInProgressWithNotAllowedConcurency								,ExcSenseEnum.CommServiceOpExc_OpInProgressWithNotAllowedConcurency},
			{OperationErrorEnum.OpNotFndByTicket													,ExcSenseEnum.CommServiceOpExc_OpNotFndByTicket},
			{OperationErrorEnum.OpQueriedForResultButIsNotInDoneState								,ExcSenseEnum.CommServiceOpExc_OpQueriedForResultButIsNotInDoneState},
			{OperationErrorEnum.OpIsChainSuccessorButInvalidRequestDataType							,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorOpNotFoundByTicket						,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorIsNotOfSameDevType						,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorIsNotOfDemandedOpType					,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorDevIdentHasDiffSN						,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorDevConnNotEquals						,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorOpNotDoneYet							,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.OpIsChainSuccessorButAncestorOpFailed								,ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed},
			{OperationErrorEnum.CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp			,ExcSenseEnum.CommServiceOpExc_CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp},
		};

		/// <summary>
		/// Tabulka, která specifikuje textová popisia význam jednotlivých variant typu ExcSenseEnum.
		/// </summary>
		public static readonly Dictionary<ExcSenseEnum, string> SENSE_MSGS = new Dictionary<ExcSenseEnum, string>()
		{
			{ExcSenseEnum.NotAvailable														   ,StrLocal.FixNotAvailable},
			{ExcSenseEnum.CommServiceDevCommExc_CannotOpenCommIntf							   ,StrLocal.FixExcCSDev_CannotOpenCommIntf},
			{ExcSenseEnum.CommServiceDevCommExc_DevCommFailed								   ,StrLocal.FixExcCSDev_DevCommFailed},
			{ExcSenseEnum.CommServiceDevCommExc_DeviceRespondedError						   ,StrLocal.FmtExcCSDev_DeviceRespondedError},
			{ExcSenseEnum.CommServiceDevCommExc_DetectedDifferentDeviceThenExpected			   ,StrLocal.FixExcCSDev_DetectedDifferentDeviceThenExpected},
			{ExcSenseEnum.CommServiceDevCommExc_KeyboardSetupActiveDetected					   ,StrLocal.FixExcCSDev_KeyboardSetupActiveDetected},
			{ExcSenseEnum.CommServiceDevCommExc_PCSetupActiveDetected					       ,StrLocal.FixExcCSDev_PCSetupActiveDetected},
			{ExcSenseEnum.CommServiceDevCommExc_WebSetupActiveDetected					       ,StrLocal.FixExcCSDev_WebSetupActiveDetected},
			{ExcSenseEnum.CommServiceDevCommExc_RecordReadActiveDetected					   ,StrLocal.FixExcCSDev_RecordReadActiveDetected},
			{ExcSenseEnum.CommServiceDevCommExc_NConfChangedDuringKeepingMode				   ,StrLocal.FixExcCSDev_NConfChangedDuringKeepingMode},
			{ExcSenseEnum.CommServiceDevCommExc_UnableToDisableFlagRecordReadActive			   ,StrLocal.FixExcCSDev_UnableToDisableFlagRecordReadActive},
			{ExcSenseEnum.CommServiceDevCommExc_UnableToDisableFlagPCSetupActive			   ,StrLocal.FixExcCSDev_UnableToDisableFlagPCSetupActive},
			{ExcSenseEnum.CommServiceDevCommExc_DeviceSignalsFullMemButNotFullMemDownloaded	   ,StrLocal.FixExcCSDev_DeviceSignalsFullMemButNotFullMemDownloaded},
			{ExcSenseEnum.CommServiceDevCommExc_AfterWriteToRtcVerifFailed					   ,StrLocal.FixExcCSDev_AfterWriteToRtcVerifFailed},
			{ExcSenseEnum.CommServiceDevCommExc_FailedToResetDevice					     	   ,StrLocal.FixExcCSDev_CommServiceDevCommExc_FailedToResetDevice},
			{ExcSenseEnum.CommServiceDevCommExc_CommOkButUnknownDeviceDetected				   ,StrLocal.FixExcCSDev_CommServiceDevCommExc_CommOkButUnknownDeviceDetected},
			
			{ExcSenseEnum.CommServiceOpExc_Unspecified										   ,StrLocal.FixExcCSOp_Unspecified},
			{ExcSenseEnum.CommServiceOpExc_OpNotSupportedByDevice							   ,StrLocal.FixExcCSOp_OpNotSupportedByDevice},
			{ExcSenseEnum.CommServiceOpExc_OpOnSameConnInProgressButDiffDevType			       ,StrLocal.FixExcCSOp_OpOnSameConnInProgressButDiffDevType},
			{ExcSenseEnum.CommServiceOpExc_SameOpInProgress									   ,StrLocal.FixExcCSOp_SameOpInProgress},
			{ExcSenseEnum.CommServiceOpExc_SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed,StrLocal.FixExcCSOp_SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed},
			{ExcSenseEnum.CommServiceOpExc_OpInProgressWithNotAllowedConcurency				   ,StrLocal.FixExcCSOp_OpInProgressWithNotAllowedConcurency},
			{ExcSenseEnum.CommServiceOpExc_OpNotFndByTicket									   ,StrLocal.FixExcCSOp_OpNotFndByTicket},
			{ExcSenseEnum.CommServiceOpExc_OpQueriedForResultButIsNotInDoneState               ,StrLocal.FixExcCSOp_OpQueriedForResultButIsNotInDoneState},
			{ExcSenseEnum.CommServiceOpExc_JoinChainOpFailed								   ,StrLocal.FixExcCSOp_JoinChainOpFailed},
			{ExcSenseEnum.CommServiceOpExc_CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp, StrLocal.FixExcCSOp_CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp},	
			
			{ExcSenseEnum.CommService_Exc													   ,StrLocal.FixExcCS},			
			{ExcSenseEnum.ServiceModel_UnhandledExc											   ,StrLocal.FixExcSMUnhandled},
			{ExcSenseEnum.ServiceModel_CommExc												   ,StrLocal.FixExcSMComm},
			{ExcSenseEnum.ServiceModel_Exc													   ,StrLocal.FixExcSM},
			
			{ExcSenseEnum.Exc																   ,StrLocal.FixExc},
			{ExcSenseEnum.Null															       ,StrLocal.FixUnknownErrorNull}
		};

		/// <summary>
		/// Chybové kódy Multiloggeru a jejich interpretace.
		/// </summary>
		public static readonly Dictionary<int, string> MULTILOGGER_DEV_ERR_RESPONSE_CODE_MSGS = new Dictionary<int, string>()
		{
				{129,                              StrLocal.FixMsgCode129},
				{130,                              StrLocal.FixMsgCode130},
				{131,                              StrLocal.FixMsgCode131},
				{132,                              StrLocal.FixMsgCode132},
				{135,                              StrLocal.FixMsgCode135},
				{136,                              StrLocal.FixMsgCode136},
				{137,                              StrLocal.FixMsgCode137},
				{138,                              StrLocal.FixMsgCode138},
				{186,                              StrLocal.FixMsgCode186},
				{187,                              StrLocal.FixMsgCode187},
				{188,                              StrLocal.FixMsgCode188},
				{189,                              StrLocal.FixMsgCode189},
				{190,                              StrLocal.FixMsgCode190},
				{191,                              StrLocal.FixMsgCode191},
				{212,                              StrLocal.FixMsgCode212},
				{213,                              StrLocal.FixMsgCode213},
				{214,                              StrLocal.FixMsgCode214}
		};


		/// <summary>
		/// Chybové kódy RS232 protokolu Loggeru a jejich interpretace
		/// </summary>
		public static readonly Dictionary<int, string> RSLOGGER_DEV_ERR_RESPONSE_CODE_MSGS = new Dictionary<int, string>()
		{
				{2,                          StrLocal.RSLoggerErrorResponseCodeStatus2},
				{3,                          StrLocal.RSLoggerErrorResponseCodeStatus3},
				{4,                          StrLocal.RSLoggerErrorResponseCodeStatus4},
		};
		#endregion
	}
}
