/*
 * Tests the FailureHandler as the failures preprocessor of a transaction, and the bookkeeping of
 * the Vm_errors view model. CommitWith renames the project information and posts the given
 * failures inside one transaction, so the handler meets them at Commit and the name afterwards
 * shows whether the change was committed or rolled back. Failure builds a message under a new
 * definition id each time.
 */
using System;
using Autodesk.Revit.DB;
using Xunit;
using Zenvavan.TalvaVel.Tools.Setting.ViewModel;
using static Zenvavan.TalvaVel.Tools.Setting.Tests.TestModel;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class FailureAndErrorTests
    {
        static TransactionStatus CommitWith(Document doc, FailureHandler handler, params FailureMessage[] failures)
        {
            using (var t = new Transaction(doc, "Test"))
            {
                var options = t.GetFailureHandlingOptions();
                options.SetFailuresPreprocessor(handler);
                t.SetFailureHandlingOptions(options);
                t.Start();
                // A change the transaction must either keep or undo, and so tells commit from
                // rollback.
                doc.ProjectInformation.Name = "Changed";
                foreach (var failure in failures) doc.PostFailure(failure);
                return t.Commit();
            }
        }

        static FailureMessage Failure(FailureSeverity severity, string text) =>
            new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), severity, text);

        [Fact]
        public void FailureHandlerDeletesWarningsAndRollsBackOnTheFirstError()
        {
            var doc = NewDocument();
            var handler = new FailureHandler();

            var status = CommitWith(doc, handler, Failure(FailureSeverity.Warning, "Overlap"),
                Failure(FailureSeverity.Error, "Broken"), Failure(FailureSeverity.Error, "Later"));

            // The posted error rolls the transaction back, and the handler keeps "Broken", the
            // first error, not "Later".
            Assert.Equal(TransactionStatus.RolledBack, status);
            Assert.Equal("Broken", handler.ErrorMessage);
            Assert.Equal("Error", handler.ErrorSeverity);
            // The rollback restores the default name the test document starts with.
            Assert.Equal("Project Information", doc.ProjectInformation.Name);
        }

        [Fact]
        public void FailureHandlerLetsWarningsCommit()
        {
            var doc = NewDocument();
            var handler = new FailureHandler();

            Assert.Equal(TransactionStatus.Committed, CommitWith(doc, handler, Failure(FailureSeverity.Warning, "Overlap")));
            // The severity of a warning is still recorded although the transaction commits.
            Assert.Equal("Warning", handler.ErrorSeverity);
            Assert.Equal("Changed", doc.ProjectInformation.Name);
        }

        [Fact]
        public void ErrorsStayUntilEveryMessageIsCleared()
        {
            var errors = new Vm_errors();

            errors.Validate("Name", false);
            errors.Validate("Name", false);
            errors.Validate("Height", false);
            // Validating "Name" twice lists it once, and names stay in the order they first
            // failed.
            Assert.Equal(new[] { "Name", "Height" }, errors._validationErrors);
            Assert.False(errors.IsNoErrors);

            errors.Validate("Name", true);
            // Clearing a name that never failed changes nothing, so "Height" still keeps errors
            // pending.
            errors.Validate("Unknown", true);
            Assert.False(errors.IsNoErrors);
            errors.Validate("Height", true);
            Assert.True(errors.IsNoErrors);
        }
    }
}
