// Stand-in for the Direct3D 9 shaders of the renderer (IDirect3DPixelShader9 and
// IDirect3DVertexShader9 built from assembler text, and the D3DX effect of an .fx file). It keeps
// the source text it is handed and the values set on it. It compiles nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace melvimex
{
	/// <summary>
	/// ピクセルシェーダ
	/// </summary>
	public class PixelShader
	{
		public readonly string source;

		public PixelShader(string source_)
		{
			source = source_;
		}
	}

	/// <summary>
	/// .fx ファイルから作るピクセルシェーダ
	/// The file is read when it is built; SetFloat keeps each value under its name.
	/// </summary>
	public class PixelShaderHLSL : PixelShader
	{
		public readonly string path;
		public readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public PixelShaderHLSL(string path_)
			: base(File.ReadAllText(path_))
		{
			path = path_;
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	/// <summary>
	/// 頂点シェーダ
	/// </summary>
	public class VertexShader
	{
		public readonly string source;

		public VertexShader(string source_)
		{
			source = source_;
		}
	}
}
