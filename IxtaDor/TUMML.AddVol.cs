using System;

namespace IxtaDor {
public partial class TUMML {
    // 音量コマンドによりMMLのデータを改変する。
    public static byte[] AddVol( sbyte add, byte[] src ) {
        int i, j;
        ushort partLen;

        // The layout is the same as the GetDataBM input: a part count, then per part a 16-bit
        // byte length and 16-bit entries (code in the low byte, parameter in the high byte).
        byte len = src[0];
        int p=1;
        for(i=0;i<len;i++){
            partLen = src[p];p++; partLen += (ushort)(src[p]<<8);p++;
            for(j=0;j<partLen;j+=2){
                // The volume parameter wraps within a byte, as in MELVOTRO's AddVol.
                if(src[p+j]==MC_V){ src[p+j+1] = (byte)(src[p+j+1] + add);}
            }
            p+=partLen;
        }
        return src;
    }
}
}
