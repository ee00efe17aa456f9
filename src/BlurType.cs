/*
 * Defines the two blur kinds a caller can pick: box or Gaussian.
 */
using UnityEngine;

public enum BlurType { Box, Gaussian }
