/*
 * Declares an element that protocol events refer to, given by its type and id.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public interface ISG3Element
    {
        ISG3ElementType ElementType { get; }
        Guid ElementId { get; }
        String ToString();
    }
}
