using System;
using UnityEngine;

namespace Condition
{
    /// <summary>
    /// A named check with string arguments, as authored on dialogue nodes and quest rewards. An
    /// empty predicate always passes; negate flips the result.
    /// </summary>
    [Serializable]
    public class Condition
    {
        [SerializeField] private string predicate;
        [SerializeField] private string[] parameters = Array.Empty<string>();
        [SerializeField] private bool negate;

        public string Predicate => predicate;
        public string[] Parameters => parameters;
        public bool Negate => negate;
        public bool IsEmpty => string.IsNullOrEmpty(predicate);
    }
}
