/*
 * A named tree node that holds optional data, a parent link and a list of children. Nodes are made
 * through CreateChildren, which sets the parent link. Removal goes through Destroy, which disposes
 * the removed node. GetPath walks the parent links up to the root to build a file system path from
 * the node names.
 */
using System;

using System.Collections.Generic;

namespace CyneBex {

	public class ITreeMx<T> : IDisposableMx where T : class {

		private T m_Data = null;

		private ITreeMx<T> m_ParentNode;
		private List<ITreeMx<T>> m_Children;

		private string m_Name;


		public ITreeMx() : this("", null, null) {
		}

		public ITreeMx(string name) : this(name, null, null) {
		}

		public ITreeMx( string name, ITreeMx<T> parentNode) : this(name, parentNode, null) {
		}

		public ITreeMx( string name, ITreeMx<T> parentNode, T data ) {
			
			this.m_ParentNode = parentNode;
			this.m_Data = data;
			this.m_Name = name;

			m_Children = new List<ITreeMx<T>>();
		}


		public ITreeMx<T> GetParent() {
			return m_ParentNode;
		}

		/// <summary>
		/// Recurses to the root, which starts from basePath, and each node with a non-empty name
		/// appends it; with basePath "tmp", an unnamed root, child "a" and grandchild "b", the
		/// grandchild gives "tmp/a/b" with the platform separator.
		/// </summary>
		public string GetPath( string basePath ) {
			string parentPath = "";
			if( m_ParentNode!=null ) {
				parentPath = m_ParentNode.GetPath( basePath );
			} else {
				parentPath = basePath;
			}
			if( m_Name!=null && m_Name.Length>0 ) {
				return System.IO.Path.Combine( parentPath, m_Name );
			} else {
				return parentPath;
			}
		}

		public bool IsRoot() {
			return m_ParentNode == null;
		}



		public T GetData() {
			return m_Data;
		}

		public void SetData( T data) {
			m_Data = data;
		}



		public ITreeMx<T> CreateChildren(string name) {
			return CreateChildren( name, null );
		}

		/// <summary>
		/// The lock covers only the Add, so concurrent callers on one parent each get their own
		/// child in the list.
		/// </summary>
		public ITreeMx<T> CreateChildren(string name, T data ) {
			lock( m_Children ) {
				ITreeMx<T> childItem = new ITreeMx<T>( name, this, data );
				m_Children.Add( childItem );
				return childItem;
			}
		}


		// Removes this node from its parent
		public void Destroy() {
			// On a root node this does nothing, because there is no parent list to remove it from.
			if( m_ParentNode!=null ) {
				m_ParentNode.Destroy( this );
			}
		}

		/// <summary>
		/// A node that is not a direct child is ignored and is not disposed.
		/// </summary>
		public void Destroy( ITreeMx<T> children ) {
			lock( m_Children ) {
				if( m_Children.Contains( children ) ) {
					m_Children.Remove( children );
					children.Dispose();
				}
			}
		}


		// Gets all children of this node!!
		public List<ITreeMx<T>> GetAllChildren() {
			// This is the live list, not a copy, so changes made through it bypass the lock used
			// by CreateChildren and Destroy.
			return m_Children;
		}

		// Gets the child of this node holding the given data
		public ITreeMx<T> GetChildren(T data) {
			// Returns the first direct child whose data Equals the given value, and returns null
			// when data is null or nothing matches.
			if( data!=null ) {
				foreach(ITreeMx<T> child in m_Children) {
					if( child.GetData()!=null ) {
						if( child.GetData().Equals(data) ) {
							return child;
						} 
					}
				}
			}
			return null;
		}

		// Checks whether this node has children
		public bool HasChildren() {
			return m_Children.Count > 0;
		}


		// CleanUpManagedResources
		protected override void DoCleanupManagedResources() {
			
			lock( m_Children ) {
				// The children are copied to an array because Destroy removes each one from
				// m_Children during the loop; each destroyed child is disposed in turn, tearing
				// down the subtree.
				ITreeMx<T>[] childrenArray = new ITreeMx<T>[m_Children.Count];
				m_Children.CopyTo( childrenArray );
				foreach( ITreeMx<T> childToRemove in childrenArray ) {
					Destroy( childToRemove );
				}
				m_Children.Clear();
				m_Children = null;
			}
			m_Data = null;
		}

		// CleanUpUnmanagedResources
		protected override void DoCleanupUnmanagedResources() {
		}


		/// <summary>
		/// Climbs to the root and prints the whole tree from there, indenting each level by one
		/// more tab.
		/// </summary>
		private void PrintTree() {
			if( m_ParentNode!=null ) {
				m_ParentNode.PrintTree();
			} else {
				System.Console.WriteLine( "===============================================================" );
				PrintNode( this, "");
				System.Console.WriteLine( "===============================================================" );
			}
		}

		private void PrintNode(ITreeMx<T> node, string prefix) {	
			string text = "NULL";
			if( node.GetData()!=null ) {
				text = node.GetData().ToString();
			}

			System.Console.WriteLine(prefix + "|- " + text );
			foreach(ITreeMx<T> childNode in node.GetAllChildren()) {
				PrintNode( childNode, prefix + "\t" );
			}// eof foreach()
		}
	}// eof class ITreeMx
}
