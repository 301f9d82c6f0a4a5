using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Maintains a single reference to each object which has an UniqueId property
	/// </summary>
	public class IdentityMap
	{
		/// <summary>
		/// A ConcurrentDictionary reached through IDictionary, so each single read or write is
		/// thread-safe. A Load running on another thread can still be seen half done.
		/// </summary>
		private IDictionary<Guid, ILevel> _identityMap = new ConcurrentDictionary<Guid, ILevel>();
		/// <summary>
		/// Rebuilds the map from scratch. Later sources overwrite earlier ones with the same
		/// UniqueId, so on a duplicate id the last one added wins, e.g. a Content over a template
		/// level.
		/// </summary>
		public void Load( WorkingDataSet workingData )
		{
			_identityMap.Clear();
			// Company may be null. The collections below must not be null, or the foreach throws.
			if ( workingData.Company != null )
			{
				workingData.Company.IterateLevels( delegate ( ILevel level, out bool keepGoing )
				{ 
					_identityMap[ level.UniqueId ] = level;
					keepGoing = true;
				} );
			}
			foreach ( ContentManager.DataModel.Security.Group group in workingData.Groups )
			{
				_identityMap[ group.UniqueId ] = group;
			}
			foreach ( User user in workingData.Users )
			{
				_identityMap[ user.UniqueId ] = user;
			}
			foreach ( ContentManager.DataModel.Security.AccessControlList list in workingData.AccessControlLists )
			{
				_identityMap[ list.UniqueId ] = list;
			}
			foreach ( Advertiser advertiser in workingData.Advertisers )
			{
				_identityMap[ advertiser.UniqueId ] = advertiser;
			}
			foreach ( ContentManager.DataModel.Apps.SignApp app in workingData.Apps )
			{
				_identityMap[ app.UniqueId ] = app;
			}
			foreach ( FormatTemplate template in workingData.Templates )
			{
				template.IterateLevels( delegate ( ILevel level, out bool keepgoing ) { _identityMap[ level.UniqueId ] = level; keepgoing = true; } );
			}
			foreach ( FormatTemplateCategory category in workingData.TemplateCategories )
			{
				category.IterateLevels( delegate ( ILevel level, out bool keepGoing ) { _identityMap[ level.UniqueId ] = level; keepGoing = true; } );
			}
			foreach ( Content content in workingData.Contents )
			{
				_identityMap[content.UniqueId] = content;
			}
		}

		public void Clear()
		{
			_identityMap.Clear();
		}

		public void DeleteItem( ILevel item )
		{
			_identityMap.Remove( item.UniqueId );
		}

		public void UpdateItem( ILevel item )
		{
			_identityMap[item.UniqueId] = item;
		}

		public void UpdateItemRecursively( ILevel item )
		{
			// Only BaseLevel instances are walked; any other ILevel is ignored and not even stored
			// itself.
			BaseLevel baseItem = item as BaseLevel;
			if ( baseItem != null )
			{
				baseItem.IterateLevels( delegate ( ILevel level, out bool keepGoing )
				{ 
					keepGoing = true; 
					UpdateItem( level ); 
				} );
			}
		}

		public bool TryGetValue( Guid id, out ILevel result )
		{
			result = RetrieveItem<ILevel>( id );
			return result != null;
		}

		/// <summary>
		/// Retrieves an item from the identity map.
		/// </summary>
		/// <remarks>
		/// If the item is found but it doesn't belong to the parent collection then the method
		/// will return null.
		/// </remarks>
		/// <typeparam name="T">Generic type.</typeparam>
		/// <param name="id">Unique Id of the item.</param>
		/// <returns>The found item or null.</returns>
		public T RetrieveItem<T>( Guid id ) where T : ILevel
		{
			ILevel temp = null;
			T result = default( T );
			// An id that is missing or held under a different type gives default(T), which is null
			// for reference types.
			if ( _identityMap.TryGetValue( id, out temp ) && temp is T )
			{
				result = (T)temp;
				// if the item is orphaned then it NEEDS to be removed
				if ( result.Parent != null && !result.Parent.Nodes.Contains( result ) )
				{
					result = default( T );
					_identityMap.Remove( id );
				}
			}
			return result;
		}
	}
}
