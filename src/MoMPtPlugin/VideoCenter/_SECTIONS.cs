/*
 * Collects the XML element and attribute names of three document formats as string constants: an
 * RSS feed with the media namespace, a ServiceProvider description and an XMLTV listing. Each
 * format gets its own struct holding only constants, so names are reached through the type, such
 * as rss.sectionItem, and the structs carry no state.
 */
using System;
namespace Mompt
{
	/// <summary>
	/// Names are grouped by the section they fall under: first the channel and its image, then the
	/// item with its enclosure, then the media-prefixed names.
	/// </summary>
	public struct rss
	{
		//******************************************************
		public const String element = "rss";
		public const String elementAtt1 = "version";
		/// <summary>
		/// The media-prefixed names below are written as literal qualified names, so they match
		/// only a document that binds the namespace to the prefix media.
		/// </summary>
		public const String elementAtt2 = "xmlns:media";
		//******************************************************
		public const String sectionChannel = "channel";
		/// <summary>
		/// XML names are case-sensitive, so these lowercase names differ from the capitalised ones
		/// in vcfg, such as title against Title.
		/// </summary>
		public const String entryTitle = "title";
		public const String entryLink = "link";
		public const String entryDescription = "description";
		public const String sectionImage = "image";
		public const String entryURL = "url";
		public const String entryHeight = "height";
		public const String entryWidth = "width";
		//******************************************************
		//******************************************************
		public const String sectionItem = "item";
		public const String entryCategory = "category";
		public const String entryPubDate = "pubDate";
		public const String entryGuid = "guid";
		public const String sectionEnclosure = "enclosure";
		public const String entryLength = "length";
		public const String entryType = "type";
		//******************************************************
		//******************************************************
		public const String sectionThumbnail = "media:thumbnail";
		//******************************************************
		public const String sectionGroup = "media:group";
		//******************************************************
		public const String entryMediaDescription = "media:description";
		//******************************************************
		public const String sectionContent = "media:content";
		public const String entryFilesize = "filesize";
		public const String entryIsDefault = "isDefault";
		public const String entryExpression = "expression";
		public const String entryBitrate = "bitrate";
		public const String entryDuration = "duration";
		public const String entryFramerate = "framerate";
		//******************************************************
	}
	public struct vcfg
	{
		//******************************************************
		public const String prefix = "nv";
		public const String element = "ServiceProvider";
		public const String elementAtt2 = "xmlns:xsi";
		/// <summary>
		/// The compiler joins these two constants, giving nv:schemaLocation, so changing prefix
		/// renames this attribute as well.
		/// </summary>
		public const String elementAtt3 = prefix + ":schemaLocation";
		public const String elementAtt4 = "Version";
		//******************************************************
		public const String sectionService = "Service";
		public const String sectionServiceAtt1 = "Type";
		public const String sectionServiceAtt2 = "Protocol";
		public const String sectionServiceAtt3 = "ProviderID";
		public const String sectionServiceAtt4 = "Timestamp";
		//******************************************************
		public const String sectionServiceDetails = "ServiceDetails";
		public const String sectionText = "Text";
		/// <summary>
		/// The xml prefix is reserved by XML itself and needs no namespace declaration, unlike the
		/// nv prefix.
		/// </summary>
		public const String sectionTextAtt1 = "xml:lang";
		public const String entryTitle = "Title";
		public const String entryDescription = "Description";
		//******************************************************
		public const String entryURI = "ServiceURI";
		public const String entryIcon = "IconURI";
		//******************************************************
	}
	public struct xmltv
	{
		//******************************************************
		public const String rootSection = "tv";
		public const String infoUrlAtt = "source-info-url";
		public const String dataUrlAtt = "source-data-url";
		public const String infoNameAtt = "generator-info-name";
		public const String liveTvAtt = "xmlns:livetv";
		//******************************************************
		public const String channelSection = "channel";
		public const String idAtt = "id";
		public const String nameEntry = "display-name";
		public const String iconEntry = "icon";
		public const String iconSrcAtt = "src";
		public const String livetvEntry = "stream-url";
		public const String livetvTypeAtt = "type";
		//******************************************************
		public const String programmeSection = "programme";
		/// <summary>
		/// In XMLTV, a programme's channel attribute holds the id of a channel element, which links
		/// each listing to its channel.
		/// </summary>
		public const String channelAtt = "channel";
		public const String startAtt = "start";
		public const String stopAtt = "stop";
		public const String titleEntry = "title";
		public const String langAtt = "lang";
		/// <summary>
		/// lang is a plain attribute name here, distinct from the prefixed xml:lang used in vcfg.
		/// </summary>
		public const String descEntry = "desc";
		//******************************************************
	}
}
