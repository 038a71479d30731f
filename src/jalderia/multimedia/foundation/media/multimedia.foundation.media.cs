namespace jalderia.multimedia.foundation.media
{
}
