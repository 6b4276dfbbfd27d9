/*
 * Outputs the serialized values list as a fresh array on each Process, or an empty array when the
 * list is null; Process always returns true.
 */
using GraphProcessor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public class ContainerNode<T> : BaseDORVILINNode
    {
        [NonSerialized, Output(name = "Out Values", allowMultiple = true)] public T[] outputs = Array.Empty<T>();
        public List<T> values = new List<T>();

        public override Color color => Color.antiqueWhite;

        protected override bool Process()
        {
            outputs = values?.ToArray() ?? Array.Empty<T>();
            return true;
        }


    }

}
