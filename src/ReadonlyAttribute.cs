/*
 * Marker attribute for fields; it carries no data or behaviour of its own.
 */
using UnityEngine;

public class ReadonlyAttribute : PropertyAttribute { }
