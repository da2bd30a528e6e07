namespace Nokia.MetadataProvider.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    //
    // Summary:
    //     Sets on items in a collection.
    //
    // Type parameters:
    //   TInput:
    //     The type of object the enumerator iterates on.
    //
    //   TResult:
    //     The type of object that will be returned for each items.

    internal interface IAsyncEnumerator<TInput, TResult> : IEnumerable<Task<TResult>>, IEnumerator<Task<TResult>>

    {
        //
        // Summary:
        //     Get the current item the enumerator is at.
        Task<TResult> GetCurrentAsync();
        //
        // Summary:
        //     Init the associated object with the enumerator.
        //
        // Parameters:
        //   input:
        //     Object to associate with the enumerator.
        Task Initialize(TInput input);
        //
        // Summary:
        //     Move the enumerator to the next item.
        bool MoveNext();
    }
}
