<?xml version="1.0"?>
<package>
  <metadata>
    <id>folio-v2</id>
    <version>1.0.0</version>
    <authors>Folio</authors>
    <description>Folio Cafe: shell, theme, dashboard, locations and modules</description>
    <summary>Shell package</summary>
    <tags>shell</tags>
    <releaseNotes>First release</releaseNotes>
  </metadata>
  <files />
  <content />
</package>
