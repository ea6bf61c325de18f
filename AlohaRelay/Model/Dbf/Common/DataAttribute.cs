/*
 * Empty marker attribute that the record models put on their properties.
 */
using System;

namespace AlohaRelay.Model.Dbf.Common
{
    public class DataAttribute:Attribute
    {
        public DataAttribute() { }
    }
}
