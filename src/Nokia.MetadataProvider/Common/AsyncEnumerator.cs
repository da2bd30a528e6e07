using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Common
{
    /// <summary>
    /// Class for resolving the results of an async operation.
    /// </summary>
    /// <typeparam name="TInput">The type of the input</typeparam>
    /// <typeparam name="TResult">The type of the result of this async operation</typeparam>
    /// <typeparam name="TIntermediate">The type of the intermediary between TInput and TResult</typeparam>
    internal class AsyncEnumerator<TInput, TResult, TIntermediate> : IAsyncEnumerator<TInput, TResult>
    {
        private IEnumerator<TIntermediate> _intermediateEnumerator;
        private bool _isDisposed;
        public Task<TResult> Current
        {
            // Each read calls GetCurrentAsync again, so the getter runs again on every access.
            // Errors from an uninitialized enumerator or missing getters surface when the task is
            // awaited, not when the property is read.
            get { return GetCurrentAsync(); }
        }
        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// This can be used to set up a getter that is asynchronous itself, just in case the client needs one for this specific type of enumerator
        /// </summary>
        public Func<TIntermediate, Task<TResult>> CurrentAsyncGetter
        { get; set; }

        /// <summary>
        /// This can be used to set up a getter in case the client needs one for this specific type of enumerator
        /// </summary>
        public Func<TIntermediate, TResult> CurrentGetter
        { get; set; }

        /// <summary>
        /// This is used to set up the initializer in case the client needs one for this specific type of enumerator.
        /// </summary>
        public Func<TInput, Task<IEnumerable<TIntermediate>>> Initializer
        { get; set; }

        /// <summary>
        /// Returns whether or not this enumerator was initialized
        /// </summary>
        public bool IsInitialized
        {
            get { return _intermediateEnumerator != null; }
        }

        /// <summary>
        /// This method releases the resources of this enumerator.
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called more than once. Afterwards IsInitialized is false, so MoveNext
            // and GetCurrentAsync throw InvalidOperationException.
            if(! _isDisposed)
            {
                if(IsInitialized)
                {
                    _intermediateEnumerator.Dispose();

                    _intermediateEnumerator = null;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// This is an asynchronous equivalent of the Current property
        /// </summary>
        public async Task<TResult> GetCurrentAsync()
        {
            AssertIsInitialized();

            var intermediate = _intermediateEnumerator.Current;

            // When both getters are set, the asynchronous one wins and CurrentGetter is ignored.
            if(CurrentAsyncGetter != null)
                return await CurrentAsyncGetter(intermediate);

            if(CurrentGetter != null)
                return CurrentGetter(intermediate);

            throw new InvalidOperationException("There aren't any getters set.");
        }

        /// <summary>
        /// Returns ourselves
        /// </summary>
        /// <returns>The enumerator itself</returns>
        public IEnumerator<Task<TResult>> GetEnumerator()
        {
            // Every enumeration shares this single instance, so it can be walked only once. A
            // foreach over it disposes the enumerator when the loop ends.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// Runs the initializer with the given input and prepares the enumeration of its results.
        /// </summary>
        /// <param name="input">the input just like that</param>
        public async Task Initialize(TInput input)
        {
            if(Initializer == null)
                throw new InvalidOperationException("There is no initializer set.");

            var results = await Initializer(input);
            // If the initializer returns null, the enumerator stays uninitialized, and MoveNext
            // throws instead of returning false.
            if(results != null)
                _intermediateEnumerator = results.GetEnumerator();
        }

        /// <summary>
        /// Moves to the next item
        /// </summary>
        /// <returns>true if it's moved, false otherwise</returns>
        public bool MoveNext()
        {
            AssertIsInitialized();
            return _intermediateEnumerator.MoveNext();
        }

        /// <summary>
        /// This just throws an exception. DO NOT use this method.
        /// </summary>
        public void Reset()
        {
            throw new NotSupportedException();
        }

        private bool AssertIsInitialized()
        {
            if(!IsInitialized)
            {
                throw new InvalidOperationException("The AsyncEnumerator must be initialized.");
            }

            // This only ever returns true; the failure case throws.
            return true;
        }
    }
}
