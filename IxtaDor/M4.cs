namespace IxtaDor {
	/// <summary>
	///  4x4行列関連
	/// </summary>
	///
	public class M4 {
		/**
		 * 行列作成
		 * @return 作成した行列配列
		 */
		public static float[] Create() {
			// The array starts all zero, so this is not an identity matrix; CreateIdentity is the
			// one to use for that.
			float[]	m = new float[16];
			return m;
		}

		/**
		 * 単位行列作成・初期化済バージョン
		 * @return 作成した行列配列
		 */
		public static float[] CreateIdentity() {
			// Identity fills every one of the 16 elements, so the fresh zeroed array is fully
			// overwritten.
			float[]	m = Identity(Create());
			return m;
		}

		/**
		 * 視線行列作成
		 * 視線変換行列を作る。
		 * ・…視点(camera.eye)
		 * ＊…参照点(camera.center)
		 * 視点upベクトル(camera.up)
		 * C…参照視線ベクトル(camera.center - camera.eye)
		 * @param eyex 視点x
		 * @param eyey 視点y
		 * @param eyez 視点z
		 * @param centerx 参照点x
		 * @param centery 参照点y
		 * @param centerz 参照点z
		 * @param upx 視線上方向ベクトルｘ
		 * @param upy 視線上方向ベクトルｙ
		 * @param upz 視線上方向ベクトルｚ
		 * @return 作成した行列配列
		 */
		public static float[] CreateLookAt(float eyex, float eyey, float eyez,
			float centerx, float centery, float centerz, float upx, float upy, float upz) {
			// The result is column-major: the camera axes go into rows 0, 1 and 2 (elements 0/4/8,
			// 1/5/9, 2/6/10), and elements 3, 7 and 11 keep their zero from Create.
			float[]	x = null;
			x = Create();
			// The forward axis points from the center back to the eye. For eye (0,0,5) and center
			// (0,0,0) it becomes (0,0,1) after normalizing.
			x[2] = (float)(eyex - centerx);
			x[6] = (float)(eyey - centery);
			x[10] = (float)(eyez - centerz);
			float	d = (float)System.Math.Sqrt(x[2] * x[2] + x[6] * x[6] + x[10] * x[10]);
			// When eye and center coincide there is no view direction, so the partly written array
			// is reset to identity instead of dividing by zero.
			if (d == 0.0) return Identity(x);
			d = (float)(1.0 / d);
			x[2] = (float)(x[2] * d);
			x[6] = (float)(x[6] * d);
			x[10] = (float)(x[10] * d);
			// The side axis is up crossed with forward. For up (0,1,0) and forward (0,0,1) it
			// gives (1,0,0).
			x[0] = (float)(upy * x[10] - upz * x[6]);
			x[4] = (float)(upz * x[2] - upx * x[10]);
			x[8] = (float)(upx * x[6] - upy * x[2]);
			d = (float)System.Math.Sqrt(x[0] * x[0] + x[4] * x[4] + x[8] * x[8]);
			// A zero length here means up is parallel to the view direction; the side axis is then
			// left as zeros rather than divided by zero.
			if (d != 0.0) {
				d = (float)(1.0 / d);
				x[0] = (float)((float)(x[0] * d));
				x[4] = (float)((float)(x[4] * d));
				x[8] = (float)((float)(x[8] * d));
			} else {
				x[0] = 0.0f;
				x[4] = 0.0f;
				x[8] = 0.0f;
			}
			// The true up axis is forward crossed with side, which keeps the three axes
			// perpendicular even when the given up vector was not.
			x[1] = (float)(x[6] * x[8] - x[10] * x[4]);
			x[5] = (float)(x[10] * x[0] - x[2] * x[8]);
			x[9] = (float)(x[2] * x[4] - x[6] * x[0]);
			d = (float)System.Math.Sqrt(x[1] * x[1] + x[5] * x[5] + x[9] * x[9]);
			if (d != 0.0) {
				d = (float)(1.0 / d);
				x[1] = (float)((float)(x[1] * d));
				x[5] = (float)((float)(x[5] * d));
				x[9] = (float)((float)(x[9] * d));
			} else {
				x[1] = 0.0f;
				x[5] = 0.0f;
				x[9] = 0.0f;
			}
			// The translation is minus each axis dotted with the eye. For eye (0,0,5) and forward
			// (0,0,1), element 14 is -5.
			x[12] = -(float)(x[0] * eyex + x[4] * eyey + x[8] * eyez);
			x[13] = -(float)(x[1] * eyex + x[5] * eyey + x[9] * eyez);
			x[14] = -(float)(x[2] * eyex + x[6] * eyey + x[10] * eyez);
			x[15] = 1.0f;

			return x;
		}

		/**
		 * 行列複製
		 * 行列配列を複製します
		 * @param m 複製する行列
		 * @return 複製した行列
		 */
		public static float[] Clone(float[] m) {
			return Copy(m, Create());
		}

		/**
		 * 行列複製
		 * 行列配列を複製し配列dstに保存する。
		 * @param src 複製する行列
		 * @param dst 複製先の行列
		 * @return 複製先の行列
		 */
		public static float[] Copy(float[] src, float[] dst) {
			// BlockCopy counts bytes, so 4 * 16 is 16 floats of 4 bytes each. Both arrays must
			// hold at least 16 elements.
			System.Buffer.BlockCopy(src, 0, dst, 0, 4 * 16);
			return dst;
		}

		/**
		 * 単位行列作成
		 * 行列配列 m に単位行列を作成する
		 * @param m 単位行列を作成する行列
		 * @return 単位行列
		 */
		public static float[] Identity(float[] m) {
			m[0] = 1.0f;
			m[1] = 0.0f;
			m[2] = 0.0f;
			m[3] = 0.0f;
			m[4] = 0.0f;
			m[5] = 1.0f;
			m[6] = 0.0f;
			m[7] = 0.0f;
			m[8] = 0.0f;
			m[9] = 0.0f;
			m[10] = 1.0f;
			m[11] = 0.0f;
			m[12] = 0.0f;
			m[13] = 0.0f;
			m[14] = 0.0f;
			m[15] = 1.0f;
			return m;
		}

		/**
		 * 視線合成
		 * 指定行列に対して視線行列を合成する。
		 * m = Create(eye.pos, eye.pos, eye.up) * m;
		 * @param eyex 視点x
		 * @param eyey 視点y
		 * @param eyez 視点z
		 * @param centerx 参照点x
		 * @param centery 参照点y
		 * @param centerz 参照点z
		 * @param upx 視線上方向ベクトルｘ
		 * @param upy 視線上方向ベクトルｙ
		 * @param upz 視線上方向ベクトルｚ
		 * @param m 行列
		 * @return 合成行列
		 */
		public static float[] LookAt(float eyex, float eyey, float eyez,
			float centerx, float centery, float centerz, float upx, float upy, float upz, float[] m) {
			// Mul writes into its second argument, so the matrix m passed in is changed and is
			// also the one returned.
			return Mul(CreateLookAt(eyex, eyey, eyez, centerx, centery, centerz, upx, upy, upz), m);
		}

		/**
		 * 行列積算
		 * dst * src を dst へ
		 * @param src 乗算する行列
		 * @param dst 乗算される行列
		 * @return dst
		 */
		public static float[] Mul(float[] src, float[] dst) {
			// Column-major: element c*4+r is row r of column c. The old dst is kept in a copy
			// first because each new value reads a whole old row.
			float[]	e = Clone(dst);
			for (int c = 0; c < 16; c += 4) {
				for (int r = 0; r < 4; r++) {
					dst[c + r] = (float)(e[r] * src[c] + e[4 + r] * src[c + 1] + e[8 + r] * src[c + 2] + e[12 + r] * src[c + 3]);
				}
			}
			return dst;
		}

		/**
		 * 拡大
		 * 指定した行列に拡大を適用する
		 * @param x X軸拡大値
		 * @param y Y軸拡大値
		 * @param z Z軸拡大値
		 * @param m 拡大を適用する行列
		 * @return 拡大
		 */
		public static float[] Scale(float x, float y, float z, float[] m) {
			// Each column is scaled in place: elements 0-3 by x, 4-7 by y and 8-11 by z. The
			// translation column 12-15 is left alone.
			m[0] = (float)(m[0] * x);
			m[1] = (float)(m[1] * x);
			m[2] = (float)(m[2] * x);
			m[3] = (float)(m[3] * x);
			m[4] = (float)(m[4] * y);
			m[5] = (float)(m[5] * y);
			m[6] = (float)(m[6] * y);
			m[7] = (float)(m[7] * y);
			m[8] = (float)(m[8] * z);
			m[9] = (float)(m[9] * z);
			m[10] = (float)(m[10] * z);
			m[11] = (float)(m[11] * z);
			return m;
		}

		/**
		 * 平行移動
		 * M(x,y,z)に原点をX、Y、Z
		 * と平行移動させる行列
		 * （[1, 0, 0, 0], [0 ,1 ,0 ,0], [0, 0, 1, 0], [X, Y, Z, 1])
		 * への乗算
		 * @param x X軸平行移動値
		 * @param y Y軸平行移動値
		 * @param z Z軸平行移動値
		 * @param m 平行移動を適用する行列
		 * @return 平行移動
		 */
		public static float[] Translate(float x, float y, float z, float[] m) {
			// Right-multiplying by a translation changes only column 12-15. On identity,
			// Translate(2,3,4) gives elements 12, 13, 14 = 2, 3, 4.
			m[12] = (float)(m[12] + m[0] * x + m[4] * y + m[8] * z);
			m[13] = (float)(m[13] + m[1] * x + m[5] * y + m[9] * z);
			m[14] = (float)(m[14] + m[2] * x + m[6] * y + m[10] * z);
			m[15] = (float)(m[15] + m[3] * x + m[7] * y + m[11] * z);
			return m;
		}
	}

}
