/*
 * Draws one glyph as a textured quad with its own transform and colour. The constructor copies the
 * caller's CharInfo, fetches the glyph's texture and quad from a FontSetting through SetFont, and
 * builds the transform. That transform uses unit scale, zero rotation and the info's position.
 * Setup moves the glyph or changes its colour, and Draw fills a DrawArg with the texture, quad,
 * transform and colour before drawing. Disposal releases the transform, the vectors, the texture
 * and the quad.
 */
using System;
using System.Collections.Generic;
using melvimex;

/// <summary>
/// 一文字分の描画リソースと配置
/// </summary>
internal class FontCharacter : IDisposable
{
	/// <summary>
	/// A private copy, so later changes to the caller's CharInfo do not move this glyph.
	/// </summary>
	protected readonly FontCharacter.CharInfo info;
	protected FontSetting.DrawResource resource;
	protected Matrix44 transform;
	protected Vector3 scale;
	protected Vector3 position;
	protected Vector3 rotation;
	/// <summary>
	/// Packed ARGB with alpha in the top byte; it stays 0 until Setup(int) is called.
	/// </summary>
	protected int color;

	public FontCharacter(FontCharacter.CharInfo charInfo, FontSetting setting)
	{
		info = new CharInfo(charInfo);
		// Nulled first so that SetFont has nothing to dispose on this first call; info must
		// already be set, because SetFont reads its code and resolution.
		resource.tex = null;
		resource.vtx = null;
		SetFont(setting);
		transform = new Matrix44();
		scale = new Vector3(1f, 1f, 1f);
		position = new Vector3(charInfo.posX, charInfo.posY, 0f);
		rotation = new Vector3(0f, 0f, 0f);
		SetTransform(scale, rotation, position);
	}

	private void ReleaseResources()
	{
		if(transform != null)
			transform.Dispose();
		if(scale != null)
			scale.Dispose();
		if(position != null)
			position.Dispose();
		if(rotation != null)
			rotation.Dispose();
		if(resource.tex != null)
			resource.tex.Dispose();
		if(resource.vtx != null)
			resource.vtx.Dispose();
	}

	//フォントから描画リソースを取得する
	public virtual void SetFont(FontSetting setting)
	{
		if(resource.tex != null)
			resource.tex.Dispose();
		if(resource.vtx != null)
			resource.vtx.Dispose();

		// The texture and quad come from info.code and info.resolution; Setup(CharInfo) does not
		// call this method, so they stay as built here until SetFont runs again.
		resource = setting.GetDrawResource(info.code, info.resolution);
	}

	public virtual void SetTransform(Vector3 scaleValue, Vector3 rotationValue, Vector3 positionValue)
	{
		transform.SetTransform3D(scaleValue, rotationValue, positionValue);
	}

	public virtual void SetPosition(FontCharacter.CharInfo charInfo)
	{
		// Only x and y change; z, scale and rotation are reused to rebuild the transform.
		position.x = charInfo.posX;
		position.y = charInfo.posY;
		SetTransform(scale, rotation, position);
	}

	//配置を変える
	public virtual void Setup(FontCharacter.CharInfo charInfo)
	{
		info.CopyFrom(charInfo);
		SetPosition(charInfo);
	}

	//色だけを変える
	public virtual void Setup(int color)
	{
		this.color = color;
	}

	public virtual void Draw(ValueType arg_)
	{
		// The glyph is drawn to the caller's DrawArg with its own texture, vertex, colour and
		// transform.
		if(resource.tex == null)
			return;
		// Unboxing makes a local copy, so the fields set below do not reach the caller's boxed
		// DrawArg.
		DrawArg arg = (DrawArg)arg_;
		arg.Texture0 = resource.tex;
		arg.Vertex = resource.vtx;
		arg.LocalWorldMatrix = transform;
		arg.PixelShaderConstant = new List<Vector4>();
		// Unpacks the ARGB int into RGBA floats: 0x80FF0000 gives (1, 0, 0, about 0.502).
		arg.PixelShaderConstant.Add(new Vector4(((color >> 16) & 0xff) / 255f, ((color >> 8) & 0xff) / 255f, (color & 0xff) / 255f, ((color >> 24) & 0xff) / 255f));
		Drawing.Draw(arg);
	}

	protected virtual void Dispose(bool disposing)
	{
		// The finalizer and Dispose() release the same set of resources, because the flag is not
		// consulted.
		ReleaseResources();
	}

	~FontCharacter()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// 文字情報
	/// </summary>
	public class CharInfo
	{
		public char code;
		public int[] cellSize;
		public float[] ratio;
		public int resolution;
		public bool visible;
		public int index;
		public float width;
		public float height;
		public float posX;
		public float posY;

		public CharInfo(FontCharacter.CharInfo other)
		{
			CopyFrom(other);
		}

		public CharInfo(char code_, int cellWidth, int cellHeight, int resolution_, float width_, float height_, float posX_, float posY_, bool visible_, int index_, float ratioX, float ratioY)
		{
			code = code_;
			resolution = resolution_;
			visible = visible_;
			index = index_;
			width = width_;
			height = height_;
			posX = posX_;
			posY = posY_;
			cellSize = new int[2];
			cellSize[0] = cellWidth;
			cellSize[1] = cellHeight;
			ratio = new float[2];
			ratio[0] = ratioX;
			ratio[1] = ratioY;
		}

		public void CopyFrom(FontCharacter.CharInfo other)
		{
			code = other.code;
			resolution = other.resolution;
			visible = other.visible;
			index = other.index;
			// Fresh arrays mean copies never share cellSize or ratio with the source; CopyTo
			// throws if the source array holds more than two elements.
			cellSize = new int[2];
			other.cellSize.CopyTo(cellSize, 0);
			ratio = new float[2];
			other.ratio.CopyTo(ratio, 0);
			width = other.width;
			height = other.height;
			posX = other.posX;
			posY = other.posY;
		}
	}
}
