// Stand-in for the ex2D sprite kit: exBitmapFont, a bitmap font asset (only passed around).
using UnityEngine;

public class exBitmapFont : Object
{
}
