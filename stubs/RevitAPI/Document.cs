// Stand-in for Revit: an in-memory document with its elements, bindings and transactions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        readonly Stack<Frame> frames = new Stack<Frame>();
        int nextId = 1;

        /// <summary>
        /// Revit gives Document no public constructor, since documents come from opening or
        /// creating a file; here one is built in memory holding only a project information element.
        /// </summary>
        public Document(ApplicationServices.Application application)
        {
            Application = application;
            Settings = new Settings();
            ParameterBindings = new BindingMap(this);
            ProjectInformation = Add(new ProjectInfo());
        }

        public ApplicationServices.Application Application { get; }
        public ProjectInfo ProjectInformation { get; }
        public BindingMap ParameterBindings { get; }
        public Settings Settings { get; }

        internal IEnumerable<Element> Elements => elements.Values.ToList();

        /// <summary>Puts an element into the model, as the host does when a model is loaded.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements.Add(element.Id.IntegerValue, element);
            return element;
        }

        /// <summary>Creates an element inside the open transaction.</summary>
        internal T Create<T>(T element) where T : Element
        {
            var frame = CurrentTransaction();
            Add(element);
            frame.Undo.Add(() => elements.Remove(element.Id.IntegerValue));
            return element;
        }

        public Element GetElement(ElementId id)
        {
            return id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        }

        public ICollection<ElementId> Delete(ElementId id)
        {
            var element = GetElement(id) ?? throw new ArgumentException("The element does not exist in the document.");
            Modify(() => elements.Add(id.IntegerValue, element));
            elements.Remove(id.IntegerValue);
            if (element is SharedParameterElement shared) ParameterBindings.Remove(shared.GuidValue);
            // Only the given id is returned here, whereas Revit also returns the ids of the
            // dependent elements it deletes along with it.
            return new List<ElementId> { id };
        }

        /// <summary>Posts a failure to the open transaction; its preprocessor sees it at commit.</summary>
        public void PostFailure(FailureMessage message)
        {
            // Nothing is returned here, where Revit returns a key for the posted failure.
            CurrentTransaction().Failures.Add(message);
        }

        internal void Modify(Action undo)
        {
            CurrentTransaction().Undo.Add(undo);
        }

        internal Frame CurrentTransaction()
        {
            if (frames.Count == 0 || frames.Peek().IsGroup)
                throw new InvalidOperationException("Attempt to modify the model outside of a transaction.");
            return frames.Peek();
        }

        internal void Begin(bool isGroup) => frames.Push(new Frame { IsGroup = isGroup });

        internal void End(bool commit)
        {
            var frame = frames.Pop();
            if (!commit)
            {
                for (int i = frame.Undo.Count - 1; i >= 0; i--) frame.Undo[i]();
            }
            else if (frames.Count > 0)
            {
                frames.Peek().Undo.AddRange(frame.Undo);
            }
        }

        internal class Frame
        {
            public bool IsGroup;
            public readonly List<Action> Undo = new List<Action>();
            public readonly List<FailureMessage> Failures = new List<FailureMessage>();
        }
    }

    public class Transaction : IDisposable
    {
        readonly Document doc;
        FailureHandlingOptions options = new FailureHandlingOptions();
        bool open;

        public Transaction(Document doc, string name)
        {
            this.doc = doc;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            if (open) throw new InvalidOperationException("The transaction has already been started.");
            doc.Begin(false);
            open = true;
            return TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (!open) throw new InvalidOperationException("The transaction has not been started.");
            var failures = doc.CurrentTransaction().Failures;
            if (failures.Count > 0 && options.Preprocessor != null)
            {
                var result = options.Preprocessor.PreprocessFailures(new FailuresAccessor(failures));
                if (result == FailureProcessingResult.ProceedWithRollBack) return RollBack();
            }
            if (failures.Any(f => f.Severity != FailureSeverity.Warning)) return RollBack();
            open = false;
            doc.End(true);
            return TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (!open) throw new InvalidOperationException("The transaction has not been started.");
            open = false;
            doc.End(false);
            return TransactionStatus.RolledBack;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => this.options = options;

        public void Dispose()
        {
            if (open) RollBack();
        }
    }

    public class TransactionGroup : IDisposable
    {
        readonly Document doc;
        bool open;

        public TransactionGroup(Document doc, string name)
        {
            this.doc = doc;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            doc.Begin(true);
            open = true;
            return TransactionStatus.Started;
        }

        /// <summary>
        /// Unlike Revit, which throws when the group was not started, Assimilate and RollBack here
        /// pop whatever frame is on top without checking.
        /// </summary>
        public TransactionStatus Assimilate()
        {
            open = false;
            doc.End(true);
            return TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            open = false;
            doc.End(false);
            return TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (open) RollBack();
        }
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        internal bool ClearAfterRollback;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }

        public FailureHandlingOptions SetClearAfterRollback(bool clear)
        {
            // The flag is stored but never read here; in Revit it keeps failures from being shown
            // to the user after a rollback.
            ClearAfterRollback = clear;
            return this;
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class FailureMessage
    {
        /// <summary>
        /// The id is dropped here, whereas a Revit failure message keeps its failure definition id.
        /// </summary>
        public FailureMessage(FailureDefinitionId id, FailureSeverity severity, string description)
        {
            Severity = severity;
            Description = description;
        }

        internal FailureSeverity Severity { get; }
        internal string Description { get; }
    }

    public class FailureMessageAccessor
    {
        internal readonly FailureMessage Message;
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }

        public string GetDescriptionText() => Message.Description;
        public FailureSeverity GetSeverity() => Message.Severity;
    }

    public class FailuresAccessor
    {
        readonly List<FailureMessage> failures;
        internal FailuresAccessor(List<FailureMessage> failures) { this.failures = failures; }

        public IList<FailureMessageAccessor> GetFailureMessages()
        {
            return failures.Select(f => new FailureMessageAccessor(f)).ToList();
        }

        public void DeleteWarning(FailureMessageAccessor message)
        {
            if (message.Message.Severity != FailureSeverity.Warning)
                throw new ArgumentException("The failure is not a warning.");
            failures.Remove(message.Message);
        }
    }
}
