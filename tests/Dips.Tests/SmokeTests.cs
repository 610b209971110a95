namespace Dips.Tests;
