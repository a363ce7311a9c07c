/*
 * One animation frame: the list of bodies read from one plot file.
 */
using System.Collections.Generic;

namespace NBodyPlayer
{
    public class Frame : List<Body>
    {
    }
}
