/*
 * Builds HTML e-mail notifications for a synchronization module: an error mail carrying a single
 * message, and a warning mail that lists newly detected problems and then still-present earlier
 * ones, grouped by problem type. Both mails use a subject with the module name and the local and
 * remote project names, each quoted and cut to 16 characters. Both end with the module's
 * serialized configuration, reflowed by _SplitLongXmlLines and HTML-encoded inside a pre block.
 * CreateMailForProblems passes each problem list to AppendProblemDescription, which groups by
 * type, writes a per-type explanation and calls AddProblems with flags choosing the columns shown.
 * All members are static and share only the format constants.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aqua.Dto.Notification;
using aqua.Utils.DataSynchronization.Configuration;
using aqua.Dto;
using System.Web;
using aqua.Utils.DataSynchronization;

namespace aqua.BusinessLogic.DataSynchronization
{
    public class SynchronizationNotificationHelper   
    {
        /// <summary>
        /// Subject format for error mails; {0} is the module name, while {1} and {2} receive the
        /// output of _NullSafeQuotedString for the local and remote project.
        /// </summary>
        const string _SUBJECTERROR = "Error in Synchronization Module {0}, Local Project {1} Remote Project {2} ";
        const string _SUBJECTWARNING = "Warning for Synchronization Module {0}, Local Project {1} Remote Project {2} ";
        /// <summary>
        /// Body template for warning mails with five slots, filled in this order by
        /// CreateMailForProblems: header, new-problem list, explanatory middle text, known-problem
        /// section (empty when there are none), and the encoded configuration dump inside pre/code
        /// so its line breaks and indentation survive in HTML.
        /// </summary>
        const string _BODYWARNING = "<html><head></head><body>{0}<br/>{1}<br/><br/>{2}<br/><br/>{3}<br/><br/><br/>" +
                                    "<pre><code>{4}</code></pre>" + 
                                    "</body></html>";

        /// <summary>
        /// Builds a one-off error mail to _recipient. _message goes in as raw HTML, not encoded, so
        /// callers can use tags such as &lt;br/&gt;; a null message leaves only the blank lines and
        /// the configuration dump. _conf must not be null, and neither may its serialized section,
        /// because _SplitLongXmlLines splits it directly.
        /// </summary>
        public static Notification CreateErrorNotification(string _message, 
                                                                SynchronizationModuleConfiguration _conf, User _recipient)
        {    
            return new Notification()
            {
                Recipient = _recipient,
                Subject = string.Format(_SUBJECTERROR,new object[]{_conf.Name ,_NullSafeQuotedString(_conf.LocalProject,16),
                                                                        _NullSafeQuotedString(_conf.RemoteProjectName,16)}),
                                                                        
                Body = "<html><head></head><body>" + 
                        (_message != null ? _message + "<br/>" : "")+ "<br/><br/>" +
                        "<pre><code>" + HttpUtility.HtmlEncode(_SplitLongXmlLines(_conf.SerializeSection())) + "</code></pre>"+   
                       "</body></html>"
                
            };                                                     
        }

        /// <summary>
        /// Renders an optional name for a subject line: null becomes the text --null--, and
        /// anything else is cut to at most _maxLengthWitoutQuotes characters and wrapped in single
        /// quotes. With 16, "ABCDEFGHIJKLMNOPQRST" gives 'ABCDEFGHIJKLMNOP', and an empty string
        /// gives ''.
        /// </summary>
        private static string _NullSafeQuotedString(string _string, int _maxLengthWitoutQuotes)
        {
            if (_string != null)
                return "'" +(_string.Length > _maxLengthWitoutQuotes 
                                    ? _string.Substring(0,_maxLengthWitoutQuotes) 
                                    : _string )+ "'";
            else
                return "--null--";
        }

        /// <summary>
        /// Reflows the serialized configuration for display. The input is split on
        /// Environment.NewLine with empty lines dropped, and each line is written back followed by
        /// a newline. Only lines over 150 characters are broken, after every quote-space pair, so
        /// each attribute after the first starts a new line, indented by a width derived from the
        /// first tag. Null input throws from Split.
        /// </summary>
        private static string _SplitLongXmlLines(string _xml)
        {
            StringBuilder _sb = new StringBuilder();
            string _line;
            int _firstNodeOpen;
            int _eom;
            foreach (string _l in _xml.Split(new string[] {Environment.NewLine},StringSplitOptions.RemoveEmptyEntries))
            {
                _line = _l;
                    
                // A line of exactly 150 characters is left whole.
                if (_line.Length > 150)
                {
                    _firstNodeOpen = _line.IndexOf('<');
                    _eom = 0;
                    if (_firstNodeOpen >= 0)
                    {
                        // Worked trace: for a line starting with two spaces and then "<entry
                        // localName=...", the first '<' is at index 2 and the first space after it
                        // is at index 8, so _eom is 8 + 2 + 3 = 13.
                        _eom = _line.IndexOf(' ',_firstNodeOpen) + _firstNodeOpen + 3; //breakpoint after first node, space and 2 additional characters
                        if (_eom < 0) _eom = 4;
                    }
                    else
                    {
                        // A long line with no '<' at all gets a fixed continuation width of 4.
                        _eom = 4;
                    }

                    // PadRight pads the newline string itself to a total length of _eom, so the
                    // indent is _eom minus the newline's length. With _eom 13 and a two-character
                    // newline, each later attribute starts on a new line after 11 spaces. The
                    // quote stays at the end of the previous line, and the space that followed it
                    // is consumed.
                    _sb.Append(_line.Replace("\" ", "\"" + (Environment.NewLine.ToString().PadRight(_eom))));
                }
                else
                {
                    _sb.Append(_line);
                }
                // Every kept line, broken or not, ends with a newline, including the last one,
                // while blank input lines are gone.
                _sb.Append(Environment.NewLine);
           }
           return _sb.ToString();
        }

        /// <summary>
        /// Builds the warning mail for one synchronization run. Both lists must be non-null; its
        /// only shown caller, CreateMailsForProblems, calls it only when _newProblems has entries.
        /// New problems are listed without dates, and known problems with their stored
        /// first-occurrence time.
        /// </summary>
        internal static Notification CreateMailForProblems(List<SynchronizationProblem> _newProblems, List<SynchronizationProblem> _knownProblems, SynchronizationModuleConfiguration _conf, User _recipient)
        {
            Notification _n = new Notification();
            _n.Recipient = _recipient;
            // Same truncated, quoted project names as the error subject, but in the warning
            // format.
            _n.Subject = string.Format(_SUBJECTWARNING,
                                                                        new object[]{_conf.Name ,
                                                                                     _NullSafeQuotedString(_conf.LocalProject,16),
                                                                                     _NullSafeQuotedString(_conf.RemoteProjectName, 16)});

            // The header shows the full, unquoted project names, and a missing folder path is
            // shown as "/"; these values are inserted without HTML encoding.
            string _newProblemHeader = "Problem(s) detected in synchronization module {0}, aqua projcet: {1} Path: {2}  , remote project {3}<br/>"; 
                    _newProblemHeader = string.Format(_newProblemHeader,_conf.Name ,
                                                                        _conf.LocalProject,
                                                                        _conf.LocalFolderPath != null ? _conf.LocalFolderPath : "/", 
                                                                        _conf.RemoteProjectName);
      
            StringBuilder _newProblemDescription = new StringBuilder(); 
                          AppendProblemDescription(_newProblemDescription,_newProblems,false);

            string _newProblemMiddle = "<br/>These warning occured for the first time, there will not be any additional mails for them." +
                                            "<br/>These issues do not neccessarily prevent the current sync but should be adressed, " +
                                             "before they cause any sync errors.";

            StringBuilder _newKnownProblemsDescription = new StringBuilder();
                                     
            // With no known problems the fourth template slot is an empty string, leaving only the
            // surrounding line breaks.
            if (_knownProblems.Count > 0)
            {
                _newKnownProblemsDescription.Append("Additionally, the following warnings, which occured previously are still relevant (time of first occurence):<br/><br/>");
                AppendProblemDescription(_newKnownProblemsDescription,_knownProblems,true);
            }                                                            
            
            // A string[] is passed where string.Format takes params object[]; array covariance
            // lets it serve directly as the five arguments for {0} to {4} of _BODYWARNING.
            _n.Body = string.Format(_BODYWARNING, new string[]
                                                             {_newProblemHeader, 
                                                              _newProblemDescription.ToString(),
                                                              _newProblemMiddle,
                                                              _newKnownProblemsDescription.ToString(),
                                                              HttpUtility.HtmlEncode(_SplitLongXmlLines(_conf.SerializeSection()))});             
                                                              
                                                                        
            return _n;
        }

        
        /// <summary>
        /// Groups problems by Type, then for each type present writes an intro sentence, the
        /// problem lines via AddProblems, and a remedy sentence. The flags passed to AddProblems
        /// pick which fields of SynchronizationProblem are printed for that type. Types without a
        /// case, such as Problem.None, produce no text, so those problems vanish from the mail.
        /// </summary>
        private static void AppendProblemDescription(StringBuilder _text, List<SynchronizationProblem> _problems, bool _showDate)
        {
            Dictionary<SynchronizationProblem.Problem, List<SynchronizationProblem>> _problemsByType = 
                new Dictionary<SynchronizationProblem.Problem, List<SynchronizationProblem>>();
            
            List<SynchronizationProblem> _problemsSortedByType;

            foreach (SynchronizationProblem _problem in _problems)
            {
                // Within a group, problems keep their input order.
                if (!_problemsByType.TryGetValue(_problem.Type, out _problemsSortedByType))
                {
                    _problemsSortedByType = new List<SynchronizationProblem>();
                    _problemsByType.Add(_problem.Type,_problemsSortedByType);
                }
                _problemsSortedByType.Add(_problem);
            }

            List<SynchronizationProblem> _probsForType;

            foreach(SynchronizationProblem.Problem _type in _problemsByType.Keys)
            {
                
                _probsForType = _problemsByType[_type];
                switch (_type)
                { 
                    // AddProblems flag order is local field, local value, remote field, remote
                    // value, exception, date. Here only the local field is printed.
                    case SynchronizationProblem.Problem.LocalFieldMissing : 
                       _text.Append("<br/>The following fields were configured for aqua item but can not be found:<br/>");
                        AddProblems(_text,_probsForType,true,false, false, false, false,_showDate);
                        _text.Append("<br/>These fields need to be added in project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.LocalConfiguredValueMissing :
                        _text.Append("<br/>The following values are configured for aqua but not found in their configured fields:<br/>");
                        AddProblems(_text, _probsForType, true, true, false, false, false,_showDate);
                        _text.Append("<br/>These values need to be added to the fields in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.LocalImplicitValueMissing :
                        _text.Append("<br/>The following values were found in remote field but not in corresponding aqua field:<br/>");
                        // Prints local field, remote field and remote value; the local value is
                        // what is missing for this type.
                        AddProblems(_text, _probsForType, true, false, true, true,false,_showDate);
                        _text.Append("<br/>These values need to be added to the fields in aqua project configuration for this item type.<br/>");
                        _text.Append("Synchronisation will work until one of these values are used in remote system and tried to be synced to aqua.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteConfiguredValueMissing:
                        _text.Append("<br/>The following values are configured for remote system but not found in their configured fields:<br/>");
                        // Prints only the remote field and the configured remote value that the
                        // remote dictionary lacks.
                        AddProblems(_text, _probsForType, false, false, true, true,false,_showDate);
                        _text.Append("<br/>These values need to be added to the fields in remote project configuration.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteImplicitValueMissing:
                        _text.Append("<br/>The following values were found in aqua field but not in the corresponding remote field:<br/>");
                        // Prints local field, local value and remote field; the remote value is
                        // the missing piece.
                        AddProblems(_text, _probsForType, true, true, true, false,false,_showDate);
                        _text.Append("<br/>These values need to be added to the fields in remote project configuration.<br/>");
                        _text.Append("Synchronisation will work until one of these values are used in aqua and tried to be synced to remote system.<br/>");
                        break;
                    case SynchronizationProblem.Problem.TransitionLocalFromNotFound:
                        _text.Append("<br/>The following status are used as a start for a transition but not found in aqua status:<br/>");
                        AddProblems(_text, _probsForType, false, true, false, false,false, _showDate);
                        _text.Append("<br/>These values need to be added to the status in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.TransitionLocalToNotFound:
                        _text.Append("<br/>The following status are used as a endpoint for a transition but not found in aqua status:<br/>");
                        AddProblems(_text, _probsForType, false, true, false, false,false, _showDate);
                        _text.Append("<br/>These values need to be added to the status in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteIdNotFound :
                        _text.Append("<br/>The following field in aqua is configured to hold the ID of the remote item but can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false,false, _showDate);
                        _text.Append("<br/>This field must be added to the item in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteVersionNotFound:
                        _text.Append("<br/>The following field in aqua is configured to hold the Version of the remote item but can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false,false, _showDate);
                        _text.Append("<br/>This field must be added to the item in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteSyncTimeNotFound:
                        _text.Append("<br/>The following field in aqua is configured to hold the sync time but can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false, false, _showDate);
                        _text.Append("<br/>If you want to see the sync time, the field must be added to the item in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteLinkNotFound:
                        _text.Append("<br/>The following field in aqua is configured to hold the sync time but can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false, false, _showDate);
                        _text.Append("<br/>If you want to see the link, the field must be added to the item in aqua project configuration for this item type.<br/>");
                        break;
                    case SynchronizationProblem.Problem.RemoteLinkUrlNotFound:
                        _text.Append("<br/>A link is configured, but there is to hold the sync time but can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false, false, _showDate);
                        _text.Append("<br/>If you want to see the link filled, the RemoteLinkUrl must be added to the sync config in the web.config..<br/>");
                        break;
                    case SynchronizationProblem.Problem.Exception :
                        _text.Append("<br/>The following exceptions occured:<br/>");
                        // Exceptions always show their timestamp, whatever _showDate says, and
                        // print the exception text instead of any field column.
                        AddProblems(_text, _probsForType, false, false, false, false, true, true);
                        break;
                    case SynchronizationProblem.Problem.RemoteParentNotFound:
                        _text.Append("<br/>The type is configured as a Jira subtask but the field for the parent can not be found in aqua:<br/>");
                        AddProblems(_text, _probsForType, true, false, false, false, false, _showDate);
                        _text.Append("<br/>This field must be added to the item in aqua project configuration for this item type.<br/>");
                        break;
                
                }
            }

        }


        /// <summary>
        /// Writes one line per problem: eight spaces and a dash, then each enabled column as label
        /// : 'value', separated by semicolons, an optional time in parentheses, and a closing
        /// &lt;br/&gt;. Field values are HTML-encoded, so a name like A&lt;B displays literally.
        /// With local field Status and local value Open enabled, the line is "        -aqua field :
        /// 'Status';aqua value : 'Open'&lt;br/&gt;".
        /// </summary>
        private static void AddProblems(StringBuilder _sb, List<SynchronizationProblem> _problems, bool _localField, bool _localValue, bool _remoteField, bool _remoteValue, bool _exception, bool _showDate)
        {
            bool _nonFirstColumn;
            foreach (SynchronizationProblem _problem in _problems)
            {
                // Records whether a column has been written yet, so a semicolon goes only between
                // columns and never before the first.
                _nonFirstColumn = false; // ";" sepreation
                _sb.Append("        -");
                if (_localField)
                {
                    _sb.Append("aqua field : '");
                    _sb.Append(HttpUtility.HtmlEncode(_problem.LocalField));
                    _sb.Append("'");
                    _nonFirstColumn = true;
                }
                if (_localValue)
                {
                    if (_nonFirstColumn) _sb.Append(";");
                    _sb.Append("aqua value : '");
                    _sb.Append(HttpUtility.HtmlEncode(_problem.LocalValue));
                    _sb.Append("'");
                    _nonFirstColumn = true;
                }
                    
                if (_remoteField)
                {
                    if (_nonFirstColumn) _sb.Append(";");
                    _sb.Append("remote field : '");
                    _sb.Append(HttpUtility.HtmlEncode(_problem.RemoteField));
                    _sb.Append("'");
                    _nonFirstColumn = true;
                }
                if (_remoteValue)
                {
                    if (_nonFirstColumn) _sb.Append(";");
                    _sb.Append("remote value : '");
                    _sb.Append(HttpUtility.HtmlEncode(_problem.RemoteValue));
                    _sb.Append("'");
                    _nonFirstColumn = true;
                }
                if (_exception)
                {
                    if (_nonFirstColumn) _sb.Append(";");
                    _sb.Append("Exception : ");
                    // A null Ex prints an empty exception text. The <br/> that follows pushes the
                    // date onto the next line.
                    _sb.Append(HttpUtility.HtmlEncode(_problem.Ex != null ? _problem.Ex.ToString() : null));
                    _sb.Append("<br/>");
                }

                if (_showDate)
                {
                    _sb.Append(" (");
                    // StringBuilder has no DateTime overload, so this goes through Append(object)
                    // and DateTime.ToString, formatted with the current culture.
                    _sb.Append(_problem.Occurence);
                    _sb.Append(")");
                }
                _sb.Append("<br/>");
            }
        }

    }
}
