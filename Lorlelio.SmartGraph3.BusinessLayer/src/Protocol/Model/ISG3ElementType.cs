/*
 * Declares an element type pairing an ElementTypeEnum with its description and text form.
 */
using System;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;


namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public interface ISG3ElementType
    {
        ElementTypeEnum ElementType { get; }
        string Description { get; }
        String ToString();
    }
}
