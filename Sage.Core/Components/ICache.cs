using System;
using System.Collections;

namespace Sage.Core.Components
{
    /// <summary>
    /// A keyed cache of values.
    /// </summary>
    public interface ICache : IEnumerable, IDisposable
    {
        void Initialise(IConfigurationProvider configProvider);

        void Add<T>(string key, T value);

        void AddOrUpdate<T>(string key, T value);

        bool ContainsKey(string key);

        T Get<T>(string key);

        bool TryGet<T>(string key, out T value);

        bool Remove(string key);

        void Clear();
    }

    /// <summary>
    /// Supplies configuration to components.
    /// </summary>
    public interface IConfigurationProvider
    {
    }
}
