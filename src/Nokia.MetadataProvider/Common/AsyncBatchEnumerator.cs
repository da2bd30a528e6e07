using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Common
{
    /// <summary>
    /// Class for computing the results of an Enumerator in batches.
    /// </summary>
    /// <typeparam name="TInput">The type of the input</typeparam>
    /// <typeparam name="TResult">The type of the result of this batch operation</typeparam>
    /// <typeparam name="TIntermediate">The type of the intermediary between TInput and TResult</typeparam>
    internal class AsyncBatchEnumerator<TInput, TResult, TIntermediate> : IAsyncEnumerator<TInput, TResult>
    {
        private TInput _input;
        private IEnumerator<TIntermediate> _intermediateEnumerator;
        private bool _isDisposed;
        /// <summary>
        /// Start index of the next batch to request; grows by BatchSize on every load.
        /// </summary>
        private int _batchEnd;
        /// <summary>
        /// True when the last loaded batch had at least BatchSize items, so another batch may
        /// follow.
        /// </summary>
        private bool _batchFull;
        /// <summary>
        /// Set when the current batch runs out; the next read of Current then loads the next batch.
        /// </summary>
        private bool _batchExhausted;
        
        #region IAsyncEnumerator Members
        /// <summary>
        /// Batch size used in Initialize(TInput) method
        /// </summary>
        public int BatchSize
        {
            get;
            private set;
        }

        public Task<TResult> Current
        {
            // At a batch boundary a read loads the next batch; once loaded, further reads return
            // the same item without reloading.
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
        /// This is used to set up the initializer that loads a batch, given the input and the first and last index of the batch.
        /// </summary>
        public Func<TInput, int, int, Task<IEnumerable<TIntermediate>>> BatchInitializer
        { get; set; }

        /// <summary>
        /// Returns whether or not this enumerator was initialized
        /// </summary>
        public bool IsInitialized
        {
            get { return _intermediateEnumerator != null; }
        }

        public AsyncBatchEnumerator(int batchSize)
        {
            // Negative sizes become 0; with 0 every request is an empty range such as (0, -1) and
            // no batch counts as full, so only the first batch is enumerated.
            BatchSize = Math.Max(batchSize, 0);
            _batchEnd = 0;
        }

        /// <summary>
        /// This method releases the resources of this enumerator.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing. Afterwards IsInitialized is false, so MoveNext and
            // GetCurrentAsync throw.
            if(! _isDisposed)
            {
                if(_intermediateEnumerator != null)
                {
                    _intermediateEnumerator.Dispose();

                    _intermediateEnumerator = null;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// This is an asynchronous equivalent of the Current property, loading the next batch when needed
        /// </summary>
        public async Task<TResult> GetCurrentAsync()
        {
            AssertIsInitialized();

            bool moreItemsExist = await EnsureMoreItemsExist();
            if(moreItemsExist)
            {
                var intermediate = _intermediateEnumerator.Current;

                // The async getter wins when both are set.
                if(CurrentAsyncGetter != null)
                    return await CurrentAsyncGetter(intermediate);

                if(CurrentGetter != null)
                    return CurrentGetter(intermediate);

                throw new InvalidOperationException("There aren't any getters set.");
            }
            else
            {
                // A next batch that is missing or empty gives default rather than an exception.
                return default(TResult);
            }
        }

        /// <summary>
        /// Returns ourselves
        /// </summary>
        /// <returns>The enumerator itself</returns>
        public IEnumerator<Task<TResult>> GetEnumerator()
        {
            // Returns this instance, so every enumeration shares one position and none can
            // restart.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// Stores the input and loads the first batch, unless the enumerator is already initialized.
        /// </summary>
        /// <param name="input">the input just like that</param>
        public async Task Initialize(TInput input)
        {
            // A second call is ignored, even with a different input.
            if(!IsInitialized)
            {
                _input = input;
                await InitializeNextBatch();
            }
        }

        /// <summary>
        /// Moves to the next item; at the end of a full batch it reports that more items may follow
        /// </summary>
        /// <returns>true if it's moved, false otherwise</returns>
        public bool MoveNext()
        {
            // MoveNext is synchronous, so at the end of a full batch it returns true without an
            // item; the next read of Current loads it. With BatchSize 10 and 10 items, the 11th
            // MoveNext returns true and Current requests 10..19; if that yields 3 items,
            // enumeration ends after the third.
            AssertIsInitialized();
            var result = _intermediateEnumerator.MoveNext();

            if(! result)
            {
                _batchExhausted = true;
                result = _batchFull;
            }

            return result;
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
                throw new InvalidOperationException("The AsyncBatchEnumerator must be initialized.");
            }

            return true;
        }
        #endregion

        private async Task<bool> EnsureMoreItemsExist()
        {
            if(_batchExhausted)
            {
                await InitializeNextBatch();

                // Positions the new batch on its first item; false when that batch is empty.
                return MoveNext();
            }

            return true;
        }

        private async Task InitializeNextBatch()
        {
            if(BatchInitializer == null)
                throw new InvalidOperationException("There is no initializer set.");

            // A batch may hold more than BatchSize items (a source may merge pages): the next one starts after the
            // requested range, and is loaded once this one is used up.
            var results = await BatchInitializer(_input, _batchEnd, _batchEnd + BatchSize - 1);
            _batchEnd += BatchSize;
            var items = results == null ? null : results.ToList();
            _batchFull = items != null && BatchSize > 0 && items.Count >= BatchSize;
            _batchExhausted = false;
            // a later batch that fails to load ends the enumeration
            _intermediateEnumerator = items != null ? items.GetEnumerator() : IsInitialized ? new List<TIntermediate>().GetEnumerator() : null;
        }
    }
}
