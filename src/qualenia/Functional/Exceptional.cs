/*
 * Exceptional.From runs a function and captures what it throws, which lets
 * AesUtils.DecodeAes128String return a failure instead of throwing. Select, Bind and both
 * SelectMany overloads pass an exception through unchanged and call the given function only on a
 * value, so LINQ query syntax can chain steps that stop at the first failure. Match, MatchAction
 * and ToOption turn the result into something else at the end.
 */
using System;

namespace qualenia.Functional
{
    /// <summary>
    /// Either a value or the exception that stopped it from being computed.
    /// </summary>
    public struct Exceptional<T>
    {
        private readonly Exception _exception;
        private readonly T _value;

        public Exceptional(T value)
        {
            _value = value;
            _exception = null;
        }

        private Exceptional(Exception exception)
        {
            _value = default(T);
            // Raise with null still stores an exception, so IsException is true for whatever Raise
            // makes; a default struct has no exception and reads as a value of default(T).
            _exception = exception ?? new ArgumentNullException(nameof(exception));
        }

        public static Exceptional<T> Raise(Exception exception)
        {
            return new Exceptional<T>(exception);
        }

        public bool IsException => _exception != null;

        public Exception Exception => _exception;

        public T Value
        {
            get
            {
                if (IsException)
                {
                    // The stored exception becomes the inner exception, so its message and stack
                    // trace are kept.
                    throw new InvalidOperationException("Exceptional holds an exception", _exception);
                }
                return _value;
            }
        }

        public TResult Match<TResult>(Func<T, TResult> success, Func<Exception, TResult> failure)
        {
            return IsException ? failure(_exception) : success(_value);
        }

        public void MatchAction(Action<T> success, Action<Exception> failure)
        {
            if (IsException)
            {
                failure(_exception);
            }
            else
            {
                success(_value);
            }
        }

        public Exceptional<TResult> Select<TResult>(Func<T, TResult> f)
        {
            // On an exception f is never called; the same exception is rewrapped for the new type.
            return IsException ? Exceptional<TResult>.Raise(_exception) : new Exceptional<TResult>(f(_value));
        }

        public Exceptional<TResult> Bind<TResult>(Func<T, Exceptional<TResult>> f)
        {
            return IsException ? Exceptional<TResult>.Raise(_exception) : f(_value);
        }

        public Exceptional<TResult> SelectMany<TResult>(Func<T, Exceptional<TResult>> f)
        {
            return Bind(f);
        }

        public Exceptional<TResult> SelectMany<TOther, TResult>(Func<T, Exceptional<TOther>> f, Func<T, TOther, TResult> result)
        {
            var value = _value;
            // _value is copied to a local because a lambda inside a struct can't capture this;
            // result gets the value and f's value only when neither step failed.
            return Bind(v => f(v).Select(other => result(value, other)));
        }

        /// <summary>
        /// The value as Some, or None when there was an exception.
        /// </summary>
        public Option<T> ToOption()
        {
            return IsException ? Option<T>.None : Option.Some(_value);
        }

        public override string ToString()
        {
            return IsException ? string.Format("Exception({0})", _exception.Message) : string.Format("Value({0})", _value);
        }
    }

    public static class Exceptional
    {
        public static Exceptional<T> With<T>(T value)
        {
            return new Exceptional<T>(value);
        }

        /// <summary>
        /// Runs f and keeps what it throws.
        /// </summary>
        public static Exceptional<T> From<T>(Func<T> f)
        {
            try
            {
                return new Exceptional<T>(f());
            }
            catch (Exception ex)
            {
                return Exceptional<T>.Raise(ex);
            }
        }
    }
}
