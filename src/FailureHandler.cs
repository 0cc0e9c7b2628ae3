/*
 * Processes Revit transaction failures and compares parameters by Guid. The preprocessor deletes
 * each warning so the transaction can go on, but asks for a rollback at the first failure that is
 * not a warning. It keeps the text and severity of the last message it looked at in its two
 * properties, which the caller can read afterwards. The comparer treats parameters with the same
 * Guid as equal.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;


namespace Zenvavan.TalvaVel.Tools.Setting
{
    class FailureHandler : IFailuresPreprocessor
    {
        public string ErrorMessage { get; set; }
        public string ErrorSeverity { get; set; }

        public FailureHandler()
        {
            // Both stay empty if the transaction reports no failures.
            ErrorMessage = string.Empty;
            ErrorSeverity = string.Empty;
        }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            foreach (FailureMessageAccessor item in failureMessages)
            {
                try
                {
                    // Overwritten for each message, so after the loop this holds the last message
                    // processed.
                    ErrorMessage = item.GetDescriptionText();
                }
                catch
                {
                    ErrorMessage = "Unknown Error";
                }

                // If reading the severity or deleting throws, the message is skipped and the loop
                // goes on.
                try
                {
                    FailureSeverity failureType = item.GetSeverity();
                    ErrorSeverity = failureType.ToString();

                    if (failureType == FailureSeverity.Warning)
                    {
                        failuresAccessor.DeleteWarning(item);
                    }
                    else
                    {
                        // Any later messages are not examined.
                        return FailureProcessingResult.ProceedWithRollBack;
                    }
                }
                catch
                {
                }
            }
            // Reached when every message was a deleted warning or threw.
            return FailureProcessingResult.Continue;
        }
    }

    class ParameterEqualityComparer : IEqualityComparer<Tools.Model.Parameter.Parameter>
    {
        public bool Equals(Tools.Model.Parameter.Parameter x, Tools.Model.Parameter.Parameter y)
        {
            // Equality ignores every field except Guid.
            return x.Guid == y.Guid;
        }

        public int GetHashCode(Tools.Model.Parameter.Parameter obj)
        {
            return obj.Guid.GetHashCode();
        }
    }
}
