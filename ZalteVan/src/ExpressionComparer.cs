/*
 * Compares, orders and hashes objects by a key that a lambda expression pulls from each object,
 * compiling the expression once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ZalteVan
{
    public class ExpressionComparer<T, TKey> : IComparer<T>, IEqualityComparer<T>
    {
        private readonly Func<T, TKey> _CompiledFunc;

        public ExpressionComparer(Expression<Func<T, TKey>> getKey)
        {
            _CompiledFunc = getKey.Compile();
        }

        public int Compare(T x, T y) => Comparer<TKey>.Default.Compare(_CompiledFunc(x), _CompiledFunc(y));
        /// <summary>
        /// If either argument is null the result is false, even when both are null.
        /// </summary>
        public bool Equals(T x, T y) => x != null && y != null && EqualityComparer<TKey>.Default.Equals(_CompiledFunc(x), _CompiledFunc(y));
        public int GetHashCode(T obj) => EqualityComparer<TKey>.Default.GetHashCode(_CompiledFunc(obj));
    }
}
