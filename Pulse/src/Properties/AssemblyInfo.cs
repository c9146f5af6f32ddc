using System.Runtime.InteropServices;

// ESApplication names its single-instance mutex after this.
[assembly: Guid("6f3b2a7e-4c1d-4e8b-9a52-3d7c1e0b8f64")]
