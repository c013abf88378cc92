/*
 * Base classes for GraphQL transactions run through a FhirDataLayer. Subclasses build the request
 * in CreateRequest. Each Execute then forces the operation name to DataName, sends the request
 * through the manager, and turns the GraphQLResponse into a LogEvent. The typed mutation and the
 * query read response.Data[DataName] into T and pass the value to their listener. Mutations are
 * marked never cacheable, and queries always cacheable. The manager must be a FhirDataLayer, or
 * the cast in each Execute throws.
 */
using System;
using System.Threading.Tasks;
using VelriRen;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;

namespace PeldeVan.Fhir
{
    public abstract class FhirMutation : Transaction
    {
        protected abstract GraphQLRequest CreateRequest();

        public FhirMutation(string name) : base(name)
        {
            Cacheable = CACHE_NEVER;
            ErrorMessage = LibStrings.session_error_postdata;
        }

        public async override Task<LogEvent> Execute(Logger log)
        {
            GraphQLRequest request = CreateRequest();
            // Whatever name CreateRequest set is overwritten. The typed variants depend on this,
            // because they look up the reply data under DataName.
            request.OperationName = DataName;
            GraphQLResponse response = await ((FhirDataLayer)manager).ExecRequest(request, tokenSource.Token);
            // An HTTP or GraphQL error is returned unchanged. Only a reply with no error becomes
            // "Mutation OK", and Timestamp is updated in both cases.
            LogEvent result = response.Error;
            if (result == null)
            {
                result = new LogEvent(null, null, "Mutation OK", RESULT_OK);
            }
            Timestamp = DateTime.UtcNow.Ticks;
            return result;
        }
    }

    public abstract class FhirMutation<T> : FhirMutation
    {
        protected IQueryListener<T> queryListener;

        public FhirMutation(string name) : base(name) {}

        /// <summary>
        /// The listener is stored twice: typed for the data callback, and in the base listener
        /// field.
        /// </summary>
        public void SetQueryListener(IQueryListener<T> ql)
        {
            queryListener = ql;
            listener = ql;
        }

        public async override Task<LogEvent> Execute(Logger log)
        {
            GraphQLRequest request = CreateRequest();
            request.OperationName = DataName;
            GraphQLResponse response = await ((FhirDataLayer)manager).ExecRequest(request, tokenSource.Token);
            LogEvent logEvent = response.Error;
            Timestamp = DateTime.UtcNow.Ticks;
            T data = default(T);
            if (response.Data != null)
            {
                log.Debug("Mutation $ returned data, attempting to parse", DataName);
                try
                {
                    // A missing DataName key or a shape that does not fit T throws here and is
                    // handled by the catch below.
                    data = response.Data[DataName].ToObject<T>();
                    if (logEvent == null)
                    {
                        logEvent = new LogEvent(null, null, "Mutation response OK", RESULT_OK);
                    }
                }
                catch (Exception e)
                {
                    // An error already reported by the response takes priority. A parse failure is
                    // logged and turned into an error only when nothing else went wrong.
                    if (logEvent == null)
                    {
                        log.Error("Parsing " + DataName + " response to objects failed with Exception", e);
                        logEvent = new LogEvent(null, null, null, RESULT_ERROR);
                    }
                }
            }
            if (logEvent == null)
            {
                // A reply with neither data nor an error still counts as success.
                logEvent = new LogEvent(null, null, "No mutation response", RESULT_OK);
            }
            if (queryListener != null)
            {
                // The listener is called even on error, and then receives default(T) unless
                // parsing succeeded.
                queryListener.OnQueryData(DataName, data);
            }
            return logEvent;
        }
    }

    public abstract class FhirQuery<T> : DataQuery<T>
    {
        protected abstract GraphQLRequest CreateRequest();

        public FhirQuery(string name) : base(name)
        {
            Cacheable = CACHE_ALWAYS;
        }

        protected async override Task<LogEvent> ExecuteQuery(Logger log)
        {
            GraphQLRequest request = CreateRequest();
            request.OperationName = DataName;
            GraphQLResponse response = await ((FhirDataLayer)manager).ExecRequest(request, tokenSource.Token);
            // An auth error returns before Timestamp and Data are touched, so data from an earlier
            // run stays in place.
            if (response.Error != null && response.Error.Code == RESULT_AUTH_ERROR)
            {
                return response.Error;
            }

            // Got a reply but maybe not data
            Timestamp = DateTime.UtcNow.Ticks;
            // Data is cleared so that a failed parse or an empty reply does not leave an older
            // result visible.
            Data = default(T);
            LogEvent result = response.Error;
            if (response.Data != null)
            {
                log.Debug("Query $ returned data, attempting to parse", DataName);
                try
                {
                    Data = response.Data[DataName].ToObject<T>();
                    if (result == null)
                    {
                        result = new LogEvent(null, null, "Data retrieved OK", RESULT_OK);
                    }
                }
                catch (Exception e)
                {
                    if (result == null)
                    {
                        log.Error("Parsing " + DataName + " data to objects failed with Exception", e);
                        // Unlike the typed mutation, a parse failure here carries the exception
                        // and a message in the returned event.
                        result = new LogEvent(null, null, e, "Invalid data - failed parsing", RESULT_ERROR);
                    }
                }
            }
            if (result == null)
            {
                result = new LogEvent(null, null, "No data", RESULT_OK);
            }
            if (queryListener != null)
            {
                // The listener receives Data even when it is default(T) because of an error or an
                // empty reply.
                queryListener.OnQueryData(DataName, Data);
            }
            return result;
        }
    }
}
