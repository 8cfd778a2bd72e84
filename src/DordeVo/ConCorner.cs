/*
 * Four sides, left, right, bottom and top, numbered 0 to 3.
 */
using UnityEngine;

namespace DordeVo
{
    public enum ConCorner{  left, right, bottom, top}
}
