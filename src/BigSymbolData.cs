/*
 * Groups one symbol value with its width, height and a preallocated position.
 */
using FC;
using UnityEngine;

public class BigSymbolData
{
    public SymbolValue _value;
    public int _width;
    public int _height;

    public SymbolPosition _position = new SymbolPosition();
}
