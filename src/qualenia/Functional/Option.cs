/*
 * A value that may be missing, with None as the struct's default. The constructor, Option.Some,
 * Option.Return and the Some extension all build through the same null check, and Select, Bind and
 * SelectMany pass None through and run the function only on a value. LINQ query syntax can
 * therefore chain lookups that stop at the first missing one.
 */
using System;

namespace qualenia.Functional
{
    /// <summary>
    /// A value that may be missing. The default value is None, so unset fields are empty, and a
    /// null value, however it is wrapped or mapped, is None.
    /// </summary>
    public struct Option<T>
    {
        private readonly bool _isSome;
        private readonly T _value;

        public Option(T value)
        {
            _value = value;
            // For a non-nullable value type this check always passes, so Some(0) or Some(false) is
            // Some.
            _isSome = value != null;
        }

        public static Option<T> None => default(Option<T>);

        public bool IsSome => _isSome;

        public bool IsNone => !_isSome;

        public T Value
        {
            get
            {
                if (!_isSome)
                {
                    // Read Value only after checking IsSome, or use Match instead.
                    throw new InvalidOperationException("Option has no value");
                }
                return _value;
            }
        }

        public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none)
        {
            return _isSome ? some(_value) : none();
        }

        public void MatchAction(Action<T> some, Action none = null)
        {
            if (_isSome)
            {
                some(_value);
            }
            else
            {
                // none may be left out, in which case a None does nothing.
                none?.Invoke();
            }
        }

        public Option<TResult> Select<TResult>(Func<T, TResult> f)
        {
            return _isSome ? Option.Some(f(_value)) : Option<TResult>.None;
        }

        public Option<TResult> Bind<TResult>(Func<T, Option<TResult>> f)
        {
            return _isSome ? f(_value) : Option<TResult>.None;
        }

        public Option<TResult> SelectMany<TResult>(Func<T, Option<TResult>> f)
        {
            return Bind(f);
        }

        public Option<TResult> SelectMany<TOther, TResult>(Func<T, Option<TOther>> f, Func<T, TOther, TResult> result)
        {
            var value = _value;
            // _value is copied to a local because a lambda inside a struct can't capture this;
            // result runs only when this and f's result are both Some.
            return Bind(v => f(v).Select(other => result(value, other)));
        }

        public override string ToString()
        {
            return _isSome ? string.Format("Some({0})", _value) : "None";
        }
    }

    public static class Option
    {
        public static Option<T> Some<T>(T value)
        {
            return new Option<T>(value);
        }

        public static Option<T> None<T>()
        {
            return Option<T>.None;
        }

        public static Option<T> Return<T>(T value)
        {
            return new Option<T>(value);
        }
    }

    public static class OptionExtensions
    {
        /// <summary>
        /// Wraps a value met in a query; null becomes None.
        /// </summary>
        public static Option<T> Some<T>(this T value)
        {
            return new Option<T>(value);
        }
    }
}
