using System;
using Zenvavan.Operation.Utility;

namespace Zenvavan.Operation
{
    /// <summary>
    /// An operation that gives a result.
    /// </summary>
    public interface IOperation<T>
    {
        Status Set(out T param);
    }

    /// <summary>
    /// An operation that gives no result.
    /// </summary>
    public interface IOperation
    {
        Status Set();
    }

    public interface IOperator
    {
        IOperator RunOperation(IOperation operation);

        IOperator RunOperation<T>(IOperation<T> operation, out T result);

        IOperator RunOperation(Action<IOperator> action);
    }

    /// <summary>
    /// Runs operations one after another; each call returns the operator, so calls chain.
    /// </summary>
    public class Operator : IOperator
    {
        public IOperator RunOperation(IOperation operation)
        {
            operation.Set();
            return this;
        }

        public IOperator RunOperation<T>(IOperation<T> operation, out T result)
        {
            operation.Set(out result);
            return this;
        }

        public IOperator RunOperation(Action<IOperator> action)
        {
            action(this);
            return this;
        }
    }
}

namespace Zenvavan.Operation.Utility
{
    /// <summary>
    /// The outcome of an operation; Run is an operation that ran to its end.
    /// </summary>
    public sealed class Status
    {
        private Status()
        {
        }

        public static Status Run()
        {
            return new Status();
        }
    }
}
