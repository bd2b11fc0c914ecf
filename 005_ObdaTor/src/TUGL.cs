namespace TUGL {
    // GL constants and thin wrappers over the native layer (global Module1), as ObdaTor calls them.
    public class GL{
    }
}

namespace ObdaTor {
    public class GL : global::TUGL.GL{
    }

    public class TUGL{
    }
}
