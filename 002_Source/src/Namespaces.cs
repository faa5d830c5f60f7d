// Namespaces the game's files import and use nothing from (Xbox names and old library parts):
// declared empty so that their using directives resolve.
namespace Ixrero360 { }
namespace Ixrero.XML { }
namespace Ixrero.Fonts { }
namespace Ixrero.AudioNet { }
namespace Ixrero.Commerce { }
namespace Ixrero.Physics { }
namespace Ixrero.XNA { }
namespace SwfSharp360.Core.Tags { }
namespace SwfSharp360.Render.Storage { }
namespace GardaRix.Source.OtherStuff { }
