/*
 * Wraps an event record for data binding. Each property setter writes through to the entity and
 * then raises a change notification. The icon is held twice: once as a decoded BitmapSource, and
 * once as JPEG bytes on the entity. Save and Delete each create a new EventModel and pass the
 * entity to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Misarel.Entities;
using Misarel.Entities.Documents;
using Misarel.Utils;

namespace Misarel.Model.Classes
{
	public class EventInformationWrapper : EntityWrapper<Entities.EventInformation>
	{
		#region Properties

		public Entities.EventInformation EventInformation { get { return Entity; } }

		// cache
		private BitmapSource _icon;

		public BitmapSource IconJpeg
		{
			get { return _icon; }
			set
			{
				_icon = value;
				// Re-encoding on every set keeps the stored JPEG bytes in step with the cached
				// image, so a later Save persists the icon that is shown.
				EventInformation.Bitmap = BitmapHelper.ToByteArrayJpeg(_icon);
				OnPropertyChanged(() => IconJpeg);
			}
		}

		public DateTime Date
		{
			get { return EventInformation.Date; }
			set
			{
				EventInformation.Date = value;
				OnPropertyChanged(() => Date);
			}
		}

		public String Name
		{
			get { return EventInformation.Name; }
			set
			{
				EventInformation.Name = value;
				OnPropertyChanged(() => Name);
			}
		}

		public String ToolTip
		{
			get { return Name; }
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region Methods

		public Int32 Delete()
		{
			EventModel model = new EventModel();

			return model.RemoveEvent(new Entities.EventInformation[] { EventInformation });
		}

		public Int32 Save(IEnumerable<FileWrapper> files)
		{
			if (files == null)
				files = new FileWrapper[0];

			EventModel model = new EventModel();

			// Distinct drops repeated wrappers before their entities are unwrapped and passed to
			// the model.
			return model.AddEvent(Entity, files.Distinct().Select(f => f.Entity).ToArray());
		}

		#endregion

		#region Static and constructor

		public EventInformationWrapper(Misarel.Entities.EventInformation eventInfo)
			: base(eventInfo)
		{
			// The stored bytes are decoded only here; after this, the getter returns the cache
			// without touching the entity.
			_icon = BitmapHelper.ToBitmapSourceJpeg(eventInfo.Bitmap);
		}

		#endregion

	}
}
