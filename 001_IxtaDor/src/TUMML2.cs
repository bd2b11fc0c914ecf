using System;

namespace IxtaDor {
public partial class TUMML {
    public static byte[] AddVol(sbyte add, byte[] src) {
        throw new NotImplementedException();
    }
}
}
