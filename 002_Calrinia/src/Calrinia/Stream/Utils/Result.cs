/*
 * Holds either a success value (Ok) or an error value (Error). Unwrap and UnwrapError return the
 * matching value by type test and throw InvalidOperationException for the other kind, while Match
 * runs the callback that fits the kind.
 */
using System;

namespace Calrinia.Stream.Utils
{
    public abstract class Result<T, E>
    {
        public T Unwrap() => this is Ok<T, E> ok ? ok.Value : throw new InvalidOperationException("Attempted to unwrap an Err value");
        public E UnwrapError() => this is Error<T, E> error ? error.ErrorValue : throw new InvalidOperationException("Attempted to unwrap an Ok value");

        public TResult Match<TResult>(Func<T, TResult> onSuccess, Func<E, TResult> onError)
        {
            // The discard arm is reached only by a subclass other than Ok or Error, which this
            // public abstract class does not prevent.
            return this switch
            {
                Ok<T, E> ok => onSuccess(ok.Value),
                Error<T, E> error => onError(error.ErrorValue),
                _ => throw new InvalidOperationException("Invalid result state")
            };
        }

        public abstract bool IsSuccess { get; }
    }

    public sealed class Ok<T, E> : Result<T, E>
    {
        public T Value { get; }

        public Ok(T value)
        {
            Value = value;
        }

        public override bool IsSuccess => true;
    }

    public sealed class Error<T, E> : Result<T, E>
    {
        public E ErrorValue { get; }

        public Error(E errorValue)
        {
            ErrorValue = errorValue;
        }

        public override bool IsSuccess => false;
    }
}
