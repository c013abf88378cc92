/*
 * Declares a named store of UserMessage items with a capacity and a count. GetAll hands its result
 * to a query listener rather than returning it.
 */
using System.Collections.Generic;
using VelriRen.Session;

namespace VelriRen.Mes
{
    public interface IMessageStore
    {
        string Name { get; }

        int Capacity { get; }

        int Count { get; }

        bool Add(UserMessage item);

        void GetAll(IQueryListener<List<UserMessage>> listener);

        void UpdateStatus(UserMessage item);

        void DeleteAll();

        void Delete(UserMessage item);
    }
}
