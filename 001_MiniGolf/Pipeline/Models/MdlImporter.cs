// mgcb importer for the project's own model description (.mdl): placeholder models built from a
// few primitives, without any 3D tool or assimp. It builds MonoGame's NodeContent tree directly:
// MeshContent (through MeshBuilder), BoneContent skeletons and AnimationContent clips, for
// LevelModelProcessor / SkinnedLevelModelProcessor.
//
// The .mdl format: one statement a line; '#' starts a comment; numbers with '.' as the decimal
// point; lengths in metres; angles in degrees; a rotation "rx ry rz" is X, then Y, then Z (XNA
// row-vector order: CreateRotationX * CreateRotationY * CreateRotationZ).
//
//   frame <scale> [rotx <deg>] [roty <deg>] [rotz <deg>]
//       The authoring frame (at most once, before the first node): every length below is
//       multiplied by <scale>, and the rotation is put on top of the transforms of the top-level
//       nodes and bones (and of the top-level bones' keyframes). So a model can be written in
//       metres, Y up, and stored in the units and axes the game's load transform expects.
//   sun <dx> <dy> <dz> <r> <g> <b> <energy>
//       The sun of the model's effects: direction towards the sun, colour, energy.
//   lamp <0..2> <x> <y> <z> <range> <r> <g> <b> <energy>
//       One of the three lamps: position, range (light fades to 0 there), colour, energy.
//   color <r> <g> <b> [<a>]
//       Colour (0..1) of the geometry that follows: its material's DiffuseColor.
//   node <name> [parent <name>] [at <x> <y> <z>] [rot <rx> <ry> <rz>]
//       A plain node (a model bone without geometry).
//   mesh <name> [parent <name>] [at <x> <y> <z>] [rot <rx> <ry> <rz>] [bone <bone>]
//       Starts a mesh, its own node with that local transform; the geometry lines after it are
//       in its local coordinates (place a marker by `at` and draw it around 0 0 0, so the game
//       finds its position in the node transform). `bone`: every vertex follows that bone with
//       weight 1 (skinned models).
//   skin <bone>
//       The geometry after it, in the current mesh, follows that bone.
//   bone <name> [parent <name>] [at <x> <y> <z>] [rot <rx> <ry> <rz>]
//       A skeleton bone (BoneContent); at/rot: its bind pose relative to its parent bone.
//   clip <name> <duration s>
//       An animation clip (on the skeleton root).
//   key <clip> <bone> <time s> [rot <rx> <ry> <rz>] [move <dx> <dy> <dz>]
//       A keyframe: the bone's bind pose turned by rot about the bone's own origin, then moved by
//       move (parent space).
//
// Geometry (front face = the visible side and the side a ball collides from; see MdlGeometry):
//   box <x0> <y0> <z0> <x1> <y1> <z1> [in] [no <faces>]
//       axis-aligned box, faces outward (in: inward); <faces>: letters X x Y y Z z (+x, -x, ...)
//       of the faces left out.
//   quad <a> <b> <c> <d>         4 corners (x y z each), clockwise as seen from the front.
//   tri <a> <b> <c>              3 corners, clockwise as seen from the front.
//   rect <x0> <z0> <x1> <z1> <y> [down]   horizontal rectangle facing up (down: facing down).
//   slope <x0> <z0> <y0> <x1> <z1> <y1>   rectangle from edge x=x0 (height y0) to edge x=x1
//       (height y1) over z0..z1, facing up: a ramp along x.
//   wall <x0> <z0> <x1> <z1> <y0> <y1> <facing x> <facing z>
//       vertical quad from (x0,z0) to (x1,z1), heights y0..y1, facing the given horizontal way.
//   beam <x0> <y0> <z0> <x1> <y1> <z1> <width>   bar of square section between two points.
//   cyl <cx> <cy> <cz> <radius> <height> <segments> [in] [notop] [nobottom]
//       vertical cylinder from cy up; outward (in: faces the axis).
//   disc <cx> <cy> <cz> <radius> <segments> [down]    horizontal disc facing up (down).
//   cone <cx> <cy> <cz> <radius> <height> <segments>  base at cy, tip at cy+height.
//   sphere <cx> <cy> <cz> <radius> <segments>         outward.
//   dome <cx> <cy> <cz> <radius> <segments> [<lowest latitude>]   sphere band seen from inside.
//   holeplate <x0> <z0> <x1> <z1> <y> <cx> <cz> <radius> <segments>
//       floor rectangle facing up with a round hole at (cx, cz) (a cup opening).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace MiniGolf.Pipeline.Models
{
	[ContentImporter(".mdl", DisplayName = "Model Description Importer - MiniGolf", DefaultProcessor = "LevelModelProcessor")]
	public class MdlImporter : ContentImporter<NodeContent>
	{
		/// <summary>Keys of the root node's OpaqueData read by LevelModelProcessor.</summary>
		public const string SunDirectionKey = "SunDirection";
		public const string SunColorAndEnergyKey = "SunColorAndEnergy";
		public const string LampColorAndEnergyKey = "LampColorAndEnergy";
		public const string LampPosAndRangeKey = "LampPosAndRange";
		public const int LampCount = 3;

		public override NodeContent Import(string filename, ContentImporterContext context)
		{
			string fullPath = Path.GetFullPath(filename);
			return new Reader(fullPath).Read(File.ReadAllLines(fullPath));
		}

		/// <summary>One import: the state while the lines are read.</summary>
		private sealed class Reader
		{
			private readonly string m_path;
			private readonly NodeContent m_root;
			private readonly Dictionary<string, NodeContent> m_nodes = new Dictionary<string, NodeContent>();
			private readonly Dictionary<string, Matrix> m_authoredBind = new Dictionary<string, Matrix>();
			private readonly Dictionary<string, AnimationContent> m_clips = new Dictionary<string, AnimationContent>();
			private readonly List<string> m_clipOrder = new List<string>();
			private readonly Dictionary<Vector4, MaterialContent> m_materials = new Dictionary<Vector4, MaterialContent>();
			private readonly List<KeyValuePair<MeshContent, MdlGeometry>> m_meshes = new List<KeyValuePair<MeshContent, MdlGeometry>>();
			private readonly Vector4[] m_lampColor = new Vector4[LampCount];
			private readonly Vector4[] m_lampPos = new Vector4[LampCount];
			private bool m_lampsSet;

			private float m_scale = 1;
			private Matrix m_frameRotation = Matrix.Identity;
			private bool m_frameSet;
			private Vector4 m_color = Vector4.One;
			private MdlGeometry m_geometry;
			private int m_line;

			public Reader(string path)
			{
				m_path = path;
				m_root = new NodeContent
				{
					Name = Path.GetFileNameWithoutExtension(path),
					Identity = new ContentIdentity(path),
				};
			}

			private ContentIdentity Here
			{
				get { return new ContentIdentity(m_path, null, m_line.ToString(CultureInfo.InvariantCulture)); }
			}

			public NodeContent Read(string[] lines)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					m_line = i + 1;
					string text = lines[i];
					int comment = text.IndexOf('#');
					if (comment >= 0) text = text.Substring(0, comment);
					string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0) continue;
					try
					{
						Statement(words);
					}
					catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException)
					{
						throw new InvalidContentException(string.Format("line {0}: {1}", m_line, e.Message), Here, e);
					}
				}
				m_line = lines.Length;
				Finish();
				return m_root;
			}

			private void Statement(string[] w)
			{
				switch (w[0])
				{
					case "frame":
						if (m_frameSet || m_nodes.Count > 0) throw new FormatException("frame must come once, before any node");
						m_frameSet = true;
						m_scale = Number(w, 1);
						for (int i = 2; i + 1 < w.Length; i += 2)
						{
							float deg = Number(w, i + 1);
							switch (w[i])
							{
								case "rotx": m_frameRotation *= Matrix.CreateRotationX(MathHelper.ToRadians(deg)); break;
								case "roty": m_frameRotation *= Matrix.CreateRotationY(MathHelper.ToRadians(deg)); break;
								case "rotz": m_frameRotation *= Matrix.CreateRotationZ(MathHelper.ToRadians(deg)); break;
								default: throw new FormatException("frame: unknown '" + w[i] + "'");
							}
						}
						break;

					case "sun":
						Count(w, 8);
						Vector3 dir = new Vector3(Number(w, 1), Number(w, 2), Number(w, 3));
						if (dir.LengthSquared() < 1e-12f) throw new FormatException("sun: zero direction");
						m_root.OpaqueData[SunDirectionKey] = Vector3.Normalize(dir);
						m_root.OpaqueData[SunColorAndEnergyKey] = new Vector4(Number(w, 4), Number(w, 5), Number(w, 6), Number(w, 7));
						break;

					case "lamp":
						Count(w, 10);
						int lamp = (int)Number(w, 1);
						if (lamp < 0 || lamp >= LampCount) throw new FormatException("lamp index must be 0.." + (LampCount - 1));
						m_lampPos[lamp] = new Vector4(Length(w, 2), Length(w, 3), Length(w, 4), Length(w, 5));
						m_lampColor[lamp] = new Vector4(Number(w, 6), Number(w, 7), Number(w, 8), Number(w, 9));
						m_lampsSet = true;
						break;

					case "color":
						if (w.Length != 4 && w.Length != 5) throw new FormatException("color r g b [a]");
						m_color = new Vector4(Number(w, 1), Number(w, 2), Number(w, 3), w.Length == 5 ? Number(w, 4) : 1);
						if (m_geometry != null) m_geometry.Color = m_color;
						break;

					case "node":
					case "mesh":
					case "bone":
						NodeStatement(w);
						break;

					case "skin":
						Count(w, 2);
						Geometry().Bone = BoneName(w[1]);
						break;

					case "clip":
						Count(w, 3);
						if (m_clips.ContainsKey(w[1])) throw new FormatException("clip '" + w[1] + "' declared twice");
						float duration = Number(w, 2);
						if (duration <= 0) throw new FormatException("a clip needs a positive duration");
						m_clips.Add(w[1], new AnimationContent { Name = w[1], Duration = Seconds(duration), Identity = Here });
						m_clipOrder.Add(w[1]);
						break;

					case "key":
						Key(w);
						break;

					default:
						GeometryStatement(w);
						break;
				}
			}

			private void NodeStatement(string[] w)
			{
				if (w.Length < 2) throw new FormatException(w[0] + " needs a name");
				string name = w[1];
				if (m_nodes.ContainsKey(name) || name == m_root.Name) throw new FormatException("name '" + name + "' used twice");
				string parentName = null, boneName = null;
				Vector3 at = Vector3.Zero;
				Matrix rot = Matrix.Identity;
				for (int i = 2; i < w.Length;)
				{
					switch (w[i])
					{
						case "parent": parentName = w[i + 1]; i += 2; break;
						case "bone": boneName = w[i + 1]; i += 2; break;
						case "at": at = new Vector3(Length(w, i + 1), Length(w, i + 2), Length(w, i + 3)); i += 4; break;
						case "rot": rot = Rotation(w, i + 1); i += 4; break;
						default: throw new FormatException(w[0] + ": unknown '" + w[i] + "'");
					}
				}
				NodeContent parent = m_root;
				if (parentName != null && !m_nodes.TryGetValue(parentName, out parent))
				{
					throw new FormatException("unknown parent '" + parentName + "' (declare parents first)");
				}

				NodeContent node;
				switch (w[0])
				{
					case "bone":
						if (parent != m_root && !(parent is BoneContent)) throw new FormatException("a bone's parent must be a bone");
						node = new BoneContent();
						break;
					case "mesh":
						if (parent is BoneContent) throw new FormatException("put meshes under nodes, not bones (skin them with `bone`)");
						node = new MeshContent();
						break;
					default:
						if (parent is BoneContent) throw new FormatException("put nodes under nodes, not bones");
						node = new NodeContent();
						break;
				}
				Matrix local = rot * Matrix.CreateTranslation(at);
				if (node is BoneContent)
				{
					m_authoredBind[name] = local;
				}
				// Top-level nodes and bones carry the frame rotation.
				node.Transform = parent == m_root ? local * m_frameRotation : local;
				node.Name = name;
				node.Identity = Here;
				parent.Children.Add(node);
				m_nodes.Add(name, node);

				if (node is MeshContent)
				{
					m_geometry = new MdlGeometry { Color = m_color, Bone = boneName == null ? null : BoneName(boneName) };
					m_meshes.Add(new KeyValuePair<MeshContent, MdlGeometry>((MeshContent)node, m_geometry));
				}
				else
				{
					if (boneName != null) throw new FormatException("only meshes follow bones");
					m_geometry = null;
				}
			}

			private void Key(string[] w)
			{
				if (w.Length < 4) throw new FormatException("key <clip> <bone> <time> [rot rx ry rz] [move dx dy dz]");
				AnimationContent clip;
				if (!m_clips.TryGetValue(w[1], out clip)) throw new FormatException("unknown clip '" + w[1] + "' (declare it with `clip` first)");
				string bone = BoneName(w[2]);
				TimeSpan time = Seconds(Number(w, 3));
				if (time > clip.Duration) throw new FormatException("key after the end of clip '" + w[1] + "'");
				Matrix rot = Matrix.Identity;
				Vector3 move = Vector3.Zero;
				for (int i = 4; i < w.Length;)
				{
					switch (w[i])
					{
						case "rot": rot = Rotation(w, i + 1); i += 4; break;
						case "move": move = new Vector3(Length(w, i + 1), Length(w, i + 2), Length(w, i + 3)); i += 4; break;
						default: throw new FormatException("key: unknown '" + w[i] + "'");
					}
				}
				Matrix transform = rot * m_authoredBind[bone] * Matrix.CreateTranslation(move);
				if (m_nodes[bone].Parent == m_root)
				{
					transform *= m_frameRotation;
				}
				AnimationChannel channel;
				if (!clip.Channels.TryGetValue(bone, out channel))
				{
					channel = new AnimationChannel();
					clip.Channels.Add(bone, channel);
				}
				channel.Add(new AnimationKeyframe(time, transform));
			}

			private void GeometryStatement(string[] w)
			{
				MdlGeometry g = Geometry();
				switch (w[0])
				{
					case "box":
					{
						bool inward = false;
						string skip = null;
						for (int i = 7; i < w.Length; i++)
						{
							if (w[i] == "in") inward = true;
							else if (w[i] == "no") skip = w[++i];
							else throw new FormatException("box: unknown '" + w[i] + "'");
						}
						g.Box(Point(w, 1), Point(w, 4), inward, skip);
						break;
					}
					case "quad":
						Count(w, 13);
						g.Triangle(Point(w, 1), Point(w, 4), Point(w, 7));
						g.Triangle(Point(w, 1), Point(w, 7), Point(w, 10));
						break;
					case "tri":
						Count(w, 10);
						g.Triangle(Point(w, 1), Point(w, 4), Point(w, 7));
						break;
					case "rect":
					{
						if (w.Length != 6 && !(w.Length == 7 && w[6] == "down")) throw new FormatException("rect x0 z0 x1 z1 y [down]");
						float x0 = Length(w, 1), z0 = Length(w, 2), x1 = Length(w, 3), z1 = Length(w, 4), y = Length(w, 5);
						g.Quad(new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1),
							w.Length == 7 ? -Vector3.UnitY : Vector3.UnitY);
						break;
					}
					case "slope":
					{
						Count(w, 7);
						float x0 = Length(w, 1), z0 = Length(w, 2), y0 = Length(w, 3), x1 = Length(w, 4), z1 = Length(w, 5), y1 = Length(w, 6);
						g.Quad(new Vector3(x0, y0, z0), new Vector3(x1, y1, z0), new Vector3(x1, y1, z1), new Vector3(x0, y0, z1), Vector3.UnitY);
						break;
					}
					case "wall":
					{
						Count(w, 9);
						float x0 = Length(w, 1), z0 = Length(w, 2), x1 = Length(w, 3), z1 = Length(w, 4), y0 = Length(w, 5), y1 = Length(w, 6);
						Vector3 facing = new Vector3(Number(w, 7), 0, Number(w, 8));
						g.Quad(new Vector3(x0, y0, z0), new Vector3(x1, y0, z1), new Vector3(x1, y1, z1), new Vector3(x0, y1, z0), facing);
						break;
					}
					case "beam":
						Count(w, 8);
						g.Beam(Point(w, 1), Point(w, 4), Length(w, 7));
						break;
					case "cyl":
					{
						if (w.Length < 7) throw new FormatException("cyl cx cy cz radius height segments [in] [notop] [nobottom]");
						bool inward = false, top = true, bottom = true;
						for (int i = 7; i < w.Length; i++)
						{
							if (w[i] == "in") inward = true;
							else if (w[i] == "notop") top = false;
							else if (w[i] == "nobottom") bottom = false;
							else throw new FormatException("cyl: unknown '" + w[i] + "'");
						}
						g.Cylinder(Point(w, 1), Length(w, 4), Length(w, 5), Segments(w, 6), inward, top, bottom);
						break;
					}
					case "disc":
						if (w.Length != 6 && !(w.Length == 7 && w[6] == "down")) throw new FormatException("disc cx cy cz radius segments [down]");
						g.Disc(Point(w, 1), Length(w, 4), Segments(w, 5), w.Length == 7 ? -1 : 1);
						break;
					case "cone":
						Count(w, 7);
						g.Cone(Point(w, 1), Length(w, 4), Length(w, 5), Segments(w, 6));
						break;
					case "sphere":
						Count(w, 6);
						g.Sphere(Point(w, 1), Length(w, 4), Segments(w, 5));
						break;
					case "dome":
						if (w.Length != 6 && w.Length != 7) throw new FormatException("dome cx cy cz radius segments [lowest latitude]");
						g.Dome(Point(w, 1), Length(w, 4), Segments(w, 5), w.Length == 7 ? Number(w, 6) : 0);
						break;
					case "holeplate":
						Count(w, 10);
						g.HolePlate(Length(w, 1), Length(w, 2), Length(w, 3), Length(w, 4), Length(w, 5),
							Length(w, 6), Length(w, 7), Length(w, 8), Segments(w, 9));
						break;
					default:
						throw new FormatException("unknown statement '" + w[0] + "'");
				}
			}

			private void Finish()
			{
				foreach (KeyValuePair<MeshContent, MdlGeometry> pair in m_meshes)
				{
					MeshContent placeholder = pair.Key;
					MdlGeometry geometry = pair.Value;
					if (geometry.TriangleCount == 0)
					{
						throw new InvalidContentException("mesh '" + placeholder.Name + "' has no geometry", placeholder.Identity);
					}
					if (geometry.HasBones && !geometry.AllHaveBones)
					{
						throw new InvalidContentException("mesh '" + placeholder.Name + "' has geometry that follows no bone", placeholder.Identity);
					}
					MeshContent mesh = geometry.Build(placeholder.Name, Material);
					mesh.Transform = placeholder.Transform;
					mesh.Identity = placeholder.Identity;
					// Put the built mesh where the placeholder node was, with its children.
					NodeContent parent = placeholder.Parent;
					int index = parent.Children.IndexOf(placeholder);
					List<NodeContent> children = new List<NodeContent>(placeholder.Children);
					placeholder.Children.Clear();
					parent.Children[index] = mesh;
					foreach (NodeContent child in children)
					{
						mesh.Children.Add(child);
					}
				}

				BoneContent skeleton = null;
				foreach (NodeContent child in m_root.Children)
				{
					if (child is BoneContent)
					{
						if (skeleton != null) throw new InvalidContentException("more than one top-level bone: a model has one skeleton", child.Identity);
						skeleton = (BoneContent)child;
					}
				}
				foreach (string name in m_clipOrder)
				{
					if (skeleton == null) throw new InvalidContentException("clips need a skeleton", m_clips[name].Identity);
					if (m_clips[name].Channels.Count == 0) throw new InvalidContentException("clip '" + name + "' has no keys", m_clips[name].Identity);
					skeleton.Animations.Add(name, m_clips[name]);
				}

				if (m_lampsSet)
				{
					m_root.OpaqueData[LampColorAndEnergyKey] = m_lampColor;
					m_root.OpaqueData[LampPosAndRangeKey] = m_lampPos;
				}
			}

			private MaterialContent Material(Vector4 color)
			{
				MaterialContent material;
				if (!m_materials.TryGetValue(color, out material))
				{
					BasicMaterialContent basic = new BasicMaterialContent
					{
						Name = string.Format(CultureInfo.InvariantCulture, "color_{0:0.###}_{1:0.###}_{2:0.###}_{3:0.###}", color.X, color.Y, color.Z, color.W),
						Identity = new ContentIdentity(m_path),
					};
					basic.DiffuseColor = new Vector3(color.X, color.Y, color.Z);
					basic.Alpha = color.W;
					material = basic;
					m_materials.Add(color, material);
				}
				return material;
			}

			private MdlGeometry Geometry()
			{
				if (m_geometry == null) throw new FormatException("geometry outside a mesh (start one with `mesh <name>`)");
				return m_geometry;
			}

			private string BoneName(string name)
			{
				NodeContent node;
				if (!m_nodes.TryGetValue(name, out node) || !(node is BoneContent)) throw new FormatException("unknown bone '" + name + "' (declare bones first)");
				return name;
			}

			private static void Count(string[] w, int count)
			{
				if (w.Length != count) throw new FormatException(string.Format("{0} takes {1} values, found {2}", w[0], count - 1, w.Length - 1));
			}

			private static float Number(string[] w, int index)
			{
				if (index >= w.Length) throw new FormatException(w[0] + ": missing value");
				float value;
				if (!float.TryParse(w[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new FormatException("'" + w[index] + "' is not a number");
				return value;
			}

			private float Length(string[] w, int index)
			{
				return Number(w, index) * m_scale;
			}

			private Vector3 Point(string[] w, int index)
			{
				return new Vector3(Length(w, index), Length(w, index + 1), Length(w, index + 2));
			}

			private static Matrix Rotation(string[] w, int index)
			{
				return Matrix.CreateRotationX(MathHelper.ToRadians(Number(w, index)))
					* Matrix.CreateRotationY(MathHelper.ToRadians(Number(w, index + 1)))
					* Matrix.CreateRotationZ(MathHelper.ToRadians(Number(w, index + 2)));
			}

			private static int Segments(string[] w, int index)
			{
				int segments = (int)Number(w, index);
				if (segments < 3 || segments > 256) throw new FormatException("segments must be 3..256");
				return segments;
			}

			private static TimeSpan Seconds(float seconds)
			{
				return TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
			}
		}
	}
}
