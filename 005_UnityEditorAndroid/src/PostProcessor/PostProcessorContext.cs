/*
 * Stores values of any type under string keys for post-processing steps to share; Get throws on a
 * missing key or wrong type, while TryGet reports a missing key by returning false.
 */
using System;
using System.Collections.Generic;

namespace UnityEditor.Android.PostProcessor
{
    internal class PostProcessorContext
    {
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public T Get<T>(string key)
        {
            try
            {
                return (T)_data[key];
            }
            catch (Exception e)
            {
                // The caught exception survives only as text in the message, not as
                // InnerException.
                throw new Exception($"Failure while accessing {key} value\n{e}");
            }
        }

        public bool TryGet<T>(string key, out T value)
        {
            var ret = _data.TryGetValue(key, out var data);
            // A key holding a value of another type still throws InvalidCastException here instead
            // of returning false.
            if (ret) value = (T)data;
            else value = default;

            return ret;
        }

        public void Set<T>(string key, T value)
        {
            _data[key] = value;
        }
    }
}
