/*
 * Categories of Jira fields; PrepareForSave picks a mapping's Jira item field name from them.
 */
using System;

namespace aquaSyncConfiguration.Common.Jira
{
  public enum JiraFieldCategory
  {
    String,
    Text,
    Decimal,
    User,
    UserMultiChoice,
    DropDown,
    DropDownMultiChoice,
    DateTime,
    Unmapped,
  }
}
